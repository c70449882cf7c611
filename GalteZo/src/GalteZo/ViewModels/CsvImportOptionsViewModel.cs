/*
 * Backs the CSV import options dialog. Each setter writes straight into the shared
 * CsvImportOptions object, and most then call LoadFileSample. LoadFileSample rereads the file with
 * the new settings, tries to parse up to 50 rows, and sets the status text, its colour and
 * _validDataForImport. Column numbers are shown 1-based and stored 0-based. They are bounded by
 * the field count of the latest load. CanExecuteOk combines the sample result with checks on the
 * EPSG code, distinct columns and the separator. Ok then saves the options to user settings and
 * sets DialogResult true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using DotSpatial.Projections;
using LorroZo.Core.Geo.Display;
using LorroZo.FileHandling.TextFileImporters;
using GalteZo.Core;
using GalteZo.UserSettings;

namespace GalteZo.ViewModels;

public class CsvImportOptionsViewModel : ObservableObject
{
    /// <summary>
    /// Field count reported by the latest TryLoadRows call. It is the upper bound for the 1-based
    /// column setters and for check_index_value, and it keeps its value until the next reload.
    /// </summary>
    private int _numFields;

    private List<List<string>> _fileData;

    private string _importedRowsWarning = "";

    /// <summary>
    /// Kept apart from Options.Separator because Specify has no character of its own, so the chosen
    /// entry and the stored character can differ.
    /// </summary>
    private ESeparator _separator;

    private bool? _dialogResult;

    /// <summary>
    /// Set only by LoadFileSample. It is true only when the latest trial import gave at least one
    /// asset, and CanExecuteOk requires it.
    /// </summary>
    private bool _validDataForImport;

    public CsvImportOptionsViewModel(string fullFilename, CsvImportOptions options)
    {
        FullFilename = fullFilename;
        Options = options;
        // The separator choice shown follows the stored character, so a stored ';' shows SemiColon.
        _separator = Options.Separator switch { ',' => ESeparator.Comma, '\t' => ESeparator.Tab, ' ' => ESeparator.Space, ';' => ESeparator.SemiColon, _ => ESeparator.Specify };
        // Assigning through the DepthSign property rather than a field runs LoadFileSample. The
        // sample rows, field count and status message are therefore ready when the constructor
        // returns.
        DepthSign = Options.DepthsPositive ? EDepthSignTypes.Positive : EDepthSignTypes.Negative;
    }

    public CsvImportOptions Options { get; private set; }

    public string FullFilename { get; private set; }

    public string NumberRecordsString { get; private set; }

    private void LoadFileSample()
    {
        _fileData = new List<List<string>>();
        // TryLoadRows replaces the empty list just assigned, and may return null or an empty list,
        // in which case the sample is marked as not importable.
        FileData = CsvFileImporter.TryLoadRows(FullFilename, Options, out _numFields);
        if (FileData is { Count: > 0 })
        {
            // file can be imported as far as delimiter and number of fields in a row go.
            var importer = new CsvFileImporter(Options);
            List<LorroZo.Models.GPSAssets.GPSAsset> list = null;
            // Any exception from the trial import is caught and leaves list null, so a parse
            // failure is reported the same way as zero rows parsed.
            try
            {
                list = importer.ImportAssetsFromFile(FullFilename, 50); // try parsing 50 rows. Zero is OK.
            }
            catch (Exception e)
            {
                
            }

            if (list is { Count: > 0 })
            {
                ImportedRowsWarning = "Data can be imported from this file using the current settings, " +
                                      "although this does not guarantee that projection and Depth settings " +
                                      "are correct.";
                ImportedRowsWarningBackground = new SolidColorBrush(Colors.LightGreen) { Opacity = 0.4 };
                _validDataForImport = true;
            }
            else
            {
                _validDataForImport = false;
                ImportedRowsWarning = "No data can be imported from the first 50 rows of this file" +
                                      " using the current settings.";
                ImportedRowsWarningBackground = new SolidColorBrush(Colors.Red) { Opacity = 0.5 };
            }
        }
        else
        {
            _validDataForImport = false;
            ImportedRowsWarning = "No rows can be read from this file using the current settings.";
            ImportedRowsWarningBackground = new SolidColorBrush(Colors.Red) { Opacity = 0.5 };
        }
    }
    #region DataTypeOptions

    public CsvImportOptions.eFileType SelectedDataType
    {
        get => Options.FileType;
        set => Options.FileType = value;
    }

    public IEnumerable<CsvImportOptions.eFileType> DataTypeSources =>
        Enum.GetValues(typeof(CsvImportOptions.eFileType)).Cast<CsvImportOptions.eFileType>();

    /// <summary>
    /// Raises change notification so bindings re-read the sample rows whenever LoadFileSample
    /// replaces them.
    /// </summary>
    public List<List<string>> FileData
    {
        get => _fileData;
        set
        {
            _fileData = value;
            NotifyPropertyChanged(nameof(FileData));
        }
    }
    #endregion

    #region DepthOptions

    public IEnumerable<EDepthSignTypes> DepthSignTypes =>
        Enum.GetValues(typeof(EDepthSignTypes)).Cast<EDepthSignTypes>();

    public EDepthSignTypes DepthSign
    {
        get
        {
            // Derived from Options.DepthsPositive rather than stored, so it always reflects the
            // options object.
            return !Options.DepthsPositive ? EDepthSignTypes.Negative : EDepthSignTypes.Positive;
        }
        set
        {
            // Choosing Negative stores DepthsPositive as false, and either choice re-runs the
            // trial import.
            Options.DepthsPositive = value == EDepthSignTypes.Positive;
            LoadFileSample();
        }
    }

    public IEnumerable<eCSVDepthUnits> DepthUnitsList =>
        Enum.GetValues(typeof(eCSVDepthUnits)).Cast<eCSVDepthUnits>();

    public eCSVDepthUnits DepthUnits
    {
        get => Options.DepthUnits;
        set
        {
            Options.DepthUnits = value;
            LoadFileSample();
        }
    }

    #endregion

    #region SeparatorOptions

    public IEnumerable<ESeparator> Separators =>
        Enum.GetValues(typeof(ESeparator)).Cast<ESeparator>();

    public ESeparator Separator
    {
        get => _separator;
        set
        {
            _separator = value;
            // Specify has no case here, so SeparatorChar keeps its previous character until one is
            // entered. Only the four fixed choices overwrite it and trigger a reload.
            switch (value)
            {
                case ESeparator.Comma:
                    SeparatorChar = ',';
                    break;
                case ESeparator.Tab:
                    SeparatorChar = '\t';
                    break;
                case ESeparator.Space:
                    SeparatorChar = ' ';
                    break;
                case ESeparator.SemiColon:
                    SeparatorChar = ';';
                    break;
            }

            // IsCustomSeparator is computed from the choice, so it is notified here for bindings
            // to re-read it.
            NotifyPropertyChanged(nameof(IsCustomSeparator));
            NotifyPropertyChanged(nameof(SeparatorChar));
        }
    }

    public bool IsCustomSeparator => Separator == ESeparator.Specify;

    public char SeparatorChar
    {
        get => Options.Separator;
        set
        {
            // A new delimiter triggers a reload, which can change _numFields, the sample rows and
            // the validity flag.
            Options.Separator = value;
            LoadFileSample();
        }
    }

    #endregion

    #region ProjectionOptions

    public int EpsgCode
    {
        get
        {
            return Options.EpsgCode;
        }
        set
        {
            try
            {
                // FromEpsgCode is called only to validate. Its result is discarded, and an unknown
                // code throws before Options changes.
                ProjectionInfo.FromEpsgCode(value);
                Options.EpsgCode = value;
                NotifyPropertyChanged(nameof(EpsgCode));
                NotifyPropertyChanged(nameof(EpsgName));
                LoadFileSample();
            }
            catch (Exception)
            {
                // On a rejected code the stored value falls back to EPSG 4326 (WGS 84
                // latitude/longitude) and bindings are notified. The exception is then rethrown,
                // and no reload happens on this path.
                Options.EpsgCode = 4326;
                NotifyPropertyChanged(nameof(EpsgCode));
                NotifyPropertyChanged(nameof(EpsgName));
                throw;
            }
        }
    }

    public string EpsgName
    {
        get
        {
            try
            {
                // An unknown code yields an empty name instead of an exception.
                return ProjectionInfo.FromEpsgCode(Options.EpsgCode).Name;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
    #endregion
    #region IndicesOptions

    public int LatitudeIndex
    {
        // Shown 1-based and stored 0-based, so a stored index of 0 reads as column 1.
        get => Options.LatitudeIndex + 1;
        set
        {
            // Values outside 1.._numFields are ignored, but notification still fires so the
            // display returns to the stored value. With 5 fields, entering 3 stores 2, while
            // entering 7 keeps the old index.
            if (value > 0 && value <= _numFields)
                Options.LatitudeIndex = value - 1;
            NotifyPropertyChanged(nameof(LatitudeIndex));
            LoadFileSample();
        }
    }

    public int LongitudeIndex
    {
        get => Options.LongitudeIndex + 1;
        set
        {
            // Same 1-based mapping and bounds as LatitudeIndex.
            if (value > 0 && value <= _numFields)
                Options.LongitudeIndex = value - 1;
            NotifyPropertyChanged(nameof(LongitudeIndex));
            LoadFileSample();
        }
    }

    public int DepthIndex
    {
        get => Options.DepthIndex + 1;
        set
        {
            // Same 1-based mapping and bounds as LatitudeIndex.
            if (value > 0 && value <= _numFields)
                Options.DepthIndex = value - 1;
            NotifyPropertyChanged(nameof(DepthIndex));
            LoadFileSample();
        }
    }

    public bool HasDepth
    {
        get => Options.HasDepth;
        set
        {
            Options.HasDepth = value;
            LoadFileSample();
        }
    }

    public int TimeIndex
    {
        get => Options.TimeIndex + 1;
        set
        {
            // Same 1-based mapping and bounds as LatitudeIndex.
            if (value > 0 && value <= _numFields)
                Options.TimeIndex = value - 1;
            NotifyPropertyChanged(nameof(TimeIndex));
            LoadFileSample();
        }
    }

    public eTimeDisplaySetting TimeDisplaySetting
    {
        get => Options.TimeDisplaySetting;
        set
        {
            Options.TimeDisplaySetting = value;
            // Changing the time display format does not reload the sample.
            NotifyPropertyChanged(nameof(TimeDisplaySetting));
        }
    }

    public bool HasTime
    {
        get => Options.HasTime;
        set
        {
            Options.HasTime = value;
            LoadFileSample();
        }
    }

    public bool HasName
    {
        get => Options.HasName;
        set
        {
            Options.HasName = value;
            LoadFileSample();
        }
    }

    public bool HasDescription
    {
        get => Options.HasDescription;
        set
        {
            Options.HasDescription = value;
            LoadFileSample();
        }
    }

    public int NameIndex
    {
        get => Options.NameIndex + 1;
        set
        {
            // Same bounds as the other index setters, but no change notification is raised before
            // the reload.
            if (value > 0 && value <= _numFields)
                Options.NameIndex = value - 1;
            LoadFileSample();
        }
    }

    public int DescriptionIndex
    {
        get => Options.DescriptionIndex + 1;
        set
        {
            // Same bounds as the other index setters, but no change notification is raised before
            // the reload.
            if (value > 0 && value <= _numFields)
                Options.DescriptionIndex = value - 1;
            LoadFileSample();
        }
    }

    public bool? DialogResult
    {
        get => _dialogResult;
        set
        {
            _dialogResult = value;
            NotifyPropertyChanged(nameof(DialogResult));
        }
    }

    #endregion

    /// <summary>
    /// Returns true when val is a 0-based column within 0.._numFields-1 that is not already in
    /// existingIndices. A valid value is added to the list so later calls reject it: with 4 fields,
    /// latitude 0 passes, then longitude 0 fails.
    /// </summary>
    private bool check_index_value(int val, List<int> existingIndices)
    {
        var valid = val >= 0 && val < _numFields && !existingIndices.Contains(val);
        if (valid)
            existingIndices.Add(val);
        return valid;
    }

    public SolidColorBrush ImportedRowsWarningBackground
    {
        get => _importedRowsWarningBackground;
        set { _importedRowsWarningBackground = value; NotifyPropertyChanged(nameof(ImportedRowsWarningBackground)); }
    }
    public string ImportedRowsWarning
    {
        get => _importedRowsWarning;
        set { _importedRowsWarning = value; NotifyPropertyChanged(nameof(ImportedRowsWarning)); }
    }
    private SolidColorBrush _importedRowsWarningBackground;

    #region Command
    private void Ok()
    {
        // Saves the shared options object into user settings and closes with true, but only if the
        // same checks that enable the button still pass.
        if (CanExecuteOk())
        {
            UserSettingsSerializer.CsvImportOptions = Options;
            DialogResult = true;
        }
    }

    protected virtual bool CanExecuteOk()
    {
        var valid = true;
        try
        {
            ProjectionInfo.FromEpsgCode(EpsgCode);
        }
        catch (Exception)
        {
            valid = false;
        }

        var existingIndices = new List<int>();
        // Latitude, longitude and, when it is on, depth must be different columns; the
        // short-circuit stops recording at the first failure.
        if ((Options.HasDepth && !check_index_value(Options.DepthIndex, existingIndices)) ||
            !check_index_value(Options.LatitudeIndex, existingIndices) ||
            !check_index_value(Options.LongitudeIndex, existingIndices))
        {
            valid = false;
        }

        // A '\0' separator is rejected, and the final & folds in the result of the latest trial
        // import.
        valid &= Options.Separator != '\0';
        return valid & _validDataForImport;
    }

    /// <summary>
    /// A new command is built on each read of this property, with CanExecuteOk as its enablement
    /// test.
    /// </summary>
    public DelegateCommand OKCommand => new((p) => Ok(), (p) => CanExecuteOk());
    #endregion
}
