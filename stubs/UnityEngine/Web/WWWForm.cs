// Stand-in for the engine's UnityEngine.WWWForm: form fields encoded as the engine would post them.
using System.Collections.Generic;
using System.Net.Http;
using System.Text;

namespace UnityEngine
{
    public class WWWForm
    {
        private readonly List<KeyValuePair<string, byte[]>> _fields = new List<KeyValuePair<string, byte[]>>();
        private readonly List<string> _fileNames = new List<string>();
        private readonly List<string> _types = new List<string>();
        private bool _containsFiles;

        public void AddField(string fieldName, string value)
        {
            AddField(fieldName, value, Encoding.UTF8);
        }

        public void AddField(string fieldName, string value, Encoding e)
        {
            _fields.Add(new KeyValuePair<string, byte[]>(fieldName, e.GetBytes(value ?? string.Empty)));
            _fileNames.Add(null);
            _types.Add("text/plain; charset=\"" + e.WebName + "\"");
        }

        public Dictionary<string, string> headers
        {
            get
            {
                Dictionary<string, string> result = new Dictionary<string, string>();
                result["Content-Type"] = Content().Headers.ContentType.ToString();
                return result;
            }
        }

        public byte[] data
        {
            get { return Content().ReadAsByteArrayAsync().Result; }
        }

        private HttpContent _content;

        /// <summary>
        /// The content is built once and then reused, so fields added after data or headers is
        /// first read are left out. Unity's WWWForm builds its data again on each read.
        /// </summary>
        private HttpContent Content()
        {
            if (_content != null)
            {
                return _content;
            }
            if (!_containsFiles)
            {
                List<KeyValuePair<string, string>> pairs = new List<KeyValuePair<string, string>>();
                foreach (KeyValuePair<string, byte[]> field in _fields)
                {
                    // The bytes are read back as UTF-8, so a field added with another encoding is
                    // posted as UTF-8. Unity percent-encodes the field's own bytes.
                    pairs.Add(new KeyValuePair<string, string>(field.Key, Encoding.UTF8.GetString(field.Value)));
                }
                _content = new FormUrlEncodedContent(pairs);
                return _content;
            }
            MultipartFormDataContent multipart = new MultipartFormDataContent();
            for (int i = 0; i < _fields.Count; i++)
            {
                ByteArrayContent part = new ByteArrayContent(_fields[i].Value);
                part.Headers.TryAddWithoutValidation("Content-Type", _types[i]);
                if (_fileNames[i] != null)
                {
                    multipart.Add(part, _fields[i].Key, _fileNames[i]);
                }
                else
                {
                    multipart.Add(part, _fields[i].Key);
                }
            }
            _content = multipart;
            return _content;
        }
    }
}
