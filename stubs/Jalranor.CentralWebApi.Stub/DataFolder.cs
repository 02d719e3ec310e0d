// Stand-in for the central web API's storage: everything the stand-in serves is read from the data
// folder given on its command line (--data), and everything posted to it is written there.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Jalranor.CentralWebApi.Stub
{
    /// <summary>
    /// The data folder: users.json, rodeos.json, restore-rodeos.json, scores.json,
    /// mail/, standings/ and one folder per web rodeo id under rodeos/.
    /// </summary>
    public class DataFolder
    {
        /// <summary>
        /// One lock for all reads and writes, so an append never meets a half written file.
        /// </summary>
        private static readonly object _fileLock = new object();

        public DataFolder(string root)
        {
            Root = Path.GetFullPath(root);
            Directory.CreateDirectory(Root);
        }

        public string Root { get; }

        public string UsersFile => Path.Combine(Root, "users.json");

        public string DownloadListFile => Path.Combine(Root, "rodeos.json");

        public string RestoreListFile => Path.Combine(Root, "restore-rodeos.json");

        public string ScoresFile => Path.Combine(Root, "scores.json");

        public string RodeoFolder(int rodeoId)
        {
            return Path.Combine(Root, "rodeos", rodeoId.ToString(CultureInfo.InvariantCulture));
        }

        public string RodeoFile(int rodeoId, params string[] parts)
        {
            return Path.Combine(new[] { RodeoFolder(rodeoId) }.Concat(parts).ToArray());
        }

        public string ReadText(string path)
        {
            lock (_fileLock)
            {
                return File.Exists(path) ? File.ReadAllText(path) : null;
            }
        }

        /// <summary>
        /// Reads a JSON file; null when the file is not there.
        /// </summary>
        public T Read<T>(string path) where T : class
        {
            var text = ReadText(path);
            return text == null ? null : JsonConvert.DeserializeObject<T>(text);
        }

        /// <summary>
        /// Reads a JSON array file; an empty array when the file is not there.
        /// </summary>
        public JArray ReadArray(string path)
        {
            return Read<JArray>(path) ?? new JArray();
        }

        public void WriteText(string path, string text)
        {
            lock (_fileLock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, text);
            }
        }

        public void Write(string path, object value)
        {
            WriteText(path, JsonConvert.SerializeObject(value, Formatting.Indented));
        }

        /// <summary>
        /// Reads, changes and writes back one JSON file under the lock.
        /// </summary>
        public T Update<T>(string path, Func<T, T> change) where T : class
        {
            lock (_fileLock)
            {
                var result = change(Read<T>(path));
                Write(path, result);
                return result;
            }
        }

        /// <summary>
        /// Adds one item to the end of a JSON array file, with the time it was received.
        /// </summary>
        public void Append(string path, object item)
        {
            var entry = JObject.FromObject(item);
            entry.AddFirst(new JProperty("Received", DateTime.Now));
            Update<JArray>(path, list =>
            {
                list = list ?? new JArray();
                list.Add(entry);
                return list;
            });
        }

        /// <summary>
        /// The rodeo with this web id from the download list, else from the restore list.
        /// </summary>
        public JObject FindRodeo(int rodeoId)
        {
            return FindRodeo(DownloadListFile, rodeoId) ?? FindRodeo(RestoreListFile, rodeoId);
        }

        public JObject FindRodeo(string listFile, int rodeoId)
        {
            return ReadArray(listFile).OfType<JObject>().FirstOrDefault(r => (int?)r["ZensavanId"] == rodeoId);
        }

        /// <summary>
        /// Every place a rodeo's record is kept: both lists and its own Rodeo download and restore files.
        /// </summary>
        public IEnumerable<string> RodeoRecordFiles(int rodeoId)
        {
            yield return DownloadListFile;
            yield return RestoreListFile;
            yield return RodeoFile(rodeoId, "download", "Rodeo.json");
            yield return RodeoFile(rodeoId, "restore", "Rodeo.json");
        }
    }
}
