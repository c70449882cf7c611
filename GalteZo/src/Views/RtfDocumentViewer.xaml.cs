/*
 * Shows a rich-text document read from an embedded resource and opens its hyperlinks outside the
 * application. The document is loaded each time the file name changes, and again on Loaded after
 * the optional height limit is applied.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

#nullable disable
namespace Views;

public sealed partial class RtfDocumentViewer : UserControl
{
    /// <summary>
    /// Setting the name loads the document at once. The resource read is "ValdeNo.Documents." plus
    /// this value, so "Help.rtf" reads "ValdeNo.Documents.Help.rtf".
    /// </summary>
    public static readonly DependencyProperty RtfFileNameProperty = DependencyProperty.Register(
        "RTFFileName",
        typeof(string),
        typeof(RtfDocumentViewer),
        new UIPropertyMetadata(null, RTFFileNameChanged));

    /// <summary>
    /// Zero, the default for an unset double, means no height limit is applied to the text box.
    /// </summary>
    public static readonly DependencyProperty MaxHeightProperty = DependencyProperty.Register(
        "MaxHeight",
        typeof(double),
        typeof(RtfDocumentViewer));

    public RtfDocumentViewer()
    {
        InitializeComponent();
        Loaded += RtfDocumentViewer_Loaded;
    }

    public string RTFFileName
    {
        get => (string)GetValue(RtfFileNameProperty);
        set => SetValue(RtfFileNameProperty, value);
    }

    public double MaxHeight
    {
        get => (double)GetValue(MaxHeightProperty);
        set => SetValue(MaxHeightProperty, value);
    }

    /// <summary>
    /// Runs on every change of the name, including a change to null, which LoadRTFFile then
    /// ignores.
    /// </summary>
    private static void RTFFileNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is RtfDocumentViewer viewer)
            viewer.LoadRTF();
    }

    private void LoadRTF()
    {
        LoadRTFFile();
    }

    private void LoadRTFFile()
    {
        if (RTFFileName is null)
            return;
        using Stream manifestResourceStream =
            Assembly.GetExecutingAssembly().GetManifestResourceStream($"ValdeNo.Documents.{RTFFileName}")!;
        // Replaces the whole current content of the text box with the RTF read from the resource.
        new TextRange(RtfTextBox.Document.ContentStart, RtfTextBox.Document.ContentEnd).Load(manifestResourceStream, DataFormats.Rtf);
        FlowDocument document = RtfTextBox.Document;
        // Walks each context position; a hyperlink's closing boundary appears once per link, so
        // each link gets one navigate handler.
        for (TextPointer textPointer = document.ContentStart;
             textPointer != null && textPointer.CompareTo(document.ContentEnd) <= 0;
             textPointer = textPointer.GetNextContextPosition(LogicalDirection.Forward))
            if (textPointer.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.ElementEnd &&
                textPointer.Parent is Hyperlink)
                (textPointer.Parent as Hyperlink)!.RequestNavigate += Hyperlink_RequestNavigate;
    }

    private void RtfDocumentViewer_Loaded(object sender, EventArgs e)
    {
        if (MaxHeight != 0.0)
            RtfTextBox.MaxHeight = MaxHeight;
        // Loading again here also covers a name set before the control was loaded; each load
        // replaces the content and its hyperlinks.
        LoadRTFFile();
    }

    private void Hyperlink_RequestNavigate(object sender,
        System.Windows.Navigation.RequestNavigateEventArgs e)
    {
        // Hands the link's URI text to Process.Start to open it outside the application.
        Process.Start(e.Uri.ToString());
    }
}
