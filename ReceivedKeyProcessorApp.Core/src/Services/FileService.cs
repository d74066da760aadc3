/*
 * Stores and loads objects as UTF-8 JSON files through Newtonsoft.Json, with each file addressed
 * by a folder path and a file name.
 */
using Newtonsoft.Json;
using ReceivedKeyProcessorApp.Core.Contracts.Services;
using System.IO;
using System.Text;

namespace ReceivedKeyProcessorApp.Core.Services
{
    public class FileService : IFileService
    {
        /// <summary>
        /// Returns default(T), which is null for reference types, when the file is missing; a file
        /// holding malformed JSON makes the deserializer throw.
        /// </summary>
        public T Read<T>(string folderPath, string fileName)
        {
            var path = Path.Combine(folderPath, fileName);
            if (File.Exists(path))
            {
                var json = File.ReadAllText(path);
                return JsonConvert.DeserializeObject<T>(json);
            }

            return default;
        }

        public void Save<T>(string folderPath, string fileName, T content)
        {
            // Creates the folder first, because File.WriteAllText does not create missing
            // directories; an existing file of the same name is overwritten.
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }

            var fileContent = JsonConvert.SerializeObject(content);
            File.WriteAllText(Path.Combine(folderPath, fileName), fileContent, Encoding.UTF8);
        }

        public void Delete(string folderPath, string fileName)
        {
            // A null file name or a missing file is ignored, so deleting the same file twice is
            // harmless.
            if (fileName != null && File.Exists(Path.Combine(folderPath, fileName)))
            {
                File.Delete(Path.Combine(folderPath, fileName));
            }
        }
    }
}
