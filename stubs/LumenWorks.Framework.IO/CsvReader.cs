// Stand-in for LumenWorks.Framework.IO.Csv.CsvReader: a forward-only record reader over CsvHelper's CsvParser.
using System;
using System.Globalization;
using System.IO;
using CsvHelper;
using CsvHelper.Configuration;

namespace LumenWorks.Framework.IO.Csv
{
    /// <summary>
    /// This stub lacks RaiseEvent, which LumenWorks also offers for reporting bad records through
    /// its ParseError event instead of skipping or throwing.
    /// </summary>
    public enum ParseErrorAction
    {
        AdvanceToNextLine,
        ThrowException
    }

    public class MalformedCsvException : Exception
    {
        public MalformedCsvException(string rawRecord) : base("Malformed CSV record: " + rawRecord) { }
    }

    /// <summary>
    /// The field count is fixed by the first record (read ahead when FieldCount is asked before
    /// ReadNextRecord). A record with another field count, or with bad quoting, is malformed: it is
    /// skipped or thrown as DefaultParseErrorAction says. Whitespace around fields is trimmed.
    /// </summary>
    public class CsvReader : IDisposable
    {
        private readonly CsvParser _parser;
        private readonly bool _hasHeaders;
        private bool _badData;
        private int _fieldCount = -1;
        private string[] _pending;
        private string[] _record;

        public CsvReader(TextReader reader, bool hasHeaders, char delimiter, int bufferSize = 4096)
        {
            _hasHeaders = hasHeaders;
            _parser = new CsvParser(reader, new CsvConfiguration(CultureInfo.InvariantCulture)
            {
                Delimiter = delimiter.ToString(),
                BufferSize = bufferSize,
                TrimOptions = TrimOptions.Trim,
                BadDataFound = args => _badData = true
            }, false);
        }

        public ParseErrorAction DefaultParseErrorAction { get; set; } = ParseErrorAction.ThrowException;

        public int FieldCount
        {
            get
            {
                if (_fieldCount < 0) ReadFirstRecord();
                return _fieldCount;
            }
        }

        public string this[int field]
        {
            get
            {
                if (_record == null) throw new InvalidOperationException("No current record.");
                if (field < 0 || field >= _fieldCount) throw new ArgumentOutOfRangeException(nameof(field));
                return _record[field];
            }
        }

        public bool ReadNextRecord()
        {
            if (_fieldCount < 0) ReadFirstRecord();
            _record = _pending;
            _pending = null;
            while (_record == null)
            {
                string[] record = ReadRecord();
                if (record == null) return false;
                if (record.Length == _fieldCount)
                    _record = record;
                else
                    Malformed();
            }
            return true;
        }

        private void ReadFirstRecord()
        {
            string[] first = ReadRecord();
            _fieldCount = first?.Length ?? 0;
            if (!_hasHeaders) _pending = first;
        }

        private string[] ReadRecord()
        {
            while (_parser.Read())
            {
                // CsvParser reports bad quoting while it unescapes the fields, i.e. in Record.
                string[] record = _parser.Record;
                bool bad = _badData;
                _badData = false;
                if (!bad) return record;
                Malformed();
            }
            return null;
        }

        private void Malformed()
        {
            if (DefaultParseErrorAction != ParseErrorAction.AdvanceToNextLine)
                throw new MalformedCsvException(_parser.RawRecord);
        }

        public void Dispose()
        {
            _parser.Dispose();
        }
    }
}
