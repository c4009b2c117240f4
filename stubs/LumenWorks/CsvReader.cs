// Stand-in for LumenWorks.Framework.IO.Csv.CsvReader (LumenWorks CSV reader), handing on to CsvHelper's parser.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using CsvHelper;

namespace LumenWorks.Framework.IO.Csv
{
    /// <summary>
    /// Reads rows through a CsvHelper parser and copies each row's fields into an array that the
    /// indexer, FieldCount and the enumerator all read until the next ReadNextRecord call.
    /// </summary>
    public class CsvReader : IEnumerable<string[]>, IDisposable
    {
        private readonly CsvHelper.CsvReader _reader;
        private string[] _record;

        public CsvReader(TextReader reader, bool hasHeaders, char delimiter)
        {
            _reader = CsvHelper.CsvReader.Create(reader, new CsvReaderOptions
            {
                Separator = delimiter,
                HasHeader = hasHeaders,
                TrimWhitespace = true,
                CommentPrefix = '#'
            }, false);
        }

        /// <summary>
        /// FieldCount is 0 here until a record has been read, while LumenWorks reads ahead to the
        /// headers or first record and reports their field count.
        /// </summary>
        public int FieldCount
        {
            get { return _record != null ? _record.Length : 0; }
        }

        public string this[int field]
        {
            get
            {
                if (_record == null || field < 0 || field >= _record.Length)
                    throw new ArgumentOutOfRangeException("field");
                return _record[field];
            }
        }

        public bool ReadNextRecord()
        {
            _record = null;
            if (!_reader.Read())
                return false;
            _record = new string[_reader.FieldCount];
            for (int i = 0; i < _record.Length; i++)
                _record[i] = _reader.GetString(i);
            return true;
        }

        public RecordEnumerator GetEnumerator()
        {
            return new RecordEnumerator(this);
        }

        IEnumerator<string[]> IEnumerable<string[]>.GetEnumerator()
        {
            return GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
            _reader.Dispose();
        }

        public struct RecordEnumerator : IEnumerator<string[]>
        {
            private readonly CsvReader _reader;
            private string[] _current;

            public RecordEnumerator(CsvReader reader)
            {
                _reader = reader;
                _current = null;
            }

            public string[] Current
            {
                get { return _current; }
            }

            object IEnumerator.Current
            {
                get { return _current; }
            }

            public bool MoveNext()
            {
                _current = _reader.ReadNextRecord() ? _reader._record : null;
                return _current != null;
            }

            public void Reset()
            {
                throw new NotSupportedException();
            }

            public void Dispose()
            {
            }
        }
    }
}
