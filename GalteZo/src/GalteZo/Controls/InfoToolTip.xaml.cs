/*
 * User control that shows a header and a body string. Both values are copied into named XAML text
 * elements once, when the control loads.
 */
using System.Windows; 
using System.Windows.Controls; 

namespace GalteZo.Controls
{
    public partial class InfoToolTip : UserControl
    {

        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register(nameof(Header), typeof(string), typeof(InfoToolTip),
                new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty BodyProperty =
            DependencyProperty.Register(nameof(Body), typeof(string), typeof(InfoToolTip),
                new PropertyMetadata(string.Empty));

        public string Header
        {
            get { return GetValue(HeaderProperty) as string; }
            set { SetValue(HeaderProperty, value); }
        }


        public string Body
        {
            get { return GetValue(BodyProperty) as string; }
            set { SetValue(BodyProperty, value); }
        }

        public InfoToolTip()
        {
            InitializeComponent();
            // The copy happens only at Loaded, so Header or Body changes made after loading are
            // not shown.
            this.Loaded += (sender, args) =>
            {
                HeaderText.Text = Header;
                BodyText.Text = Body;
            };
        }
    }
}
