/*
 * Describes one multipart form part: postMultipart sends Value as a text part for Type 2 and
 * BinaryFile as a file part for Type 1, both under Name.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Text.Json;

namespace JalmeZo
{
    class AddDataMultipart
    {
        /// <summary>
        /// 1 - BINARY
        /// 2 - STRING
        /// </summary>
        public int Type { get; set; }
        public Byte[] BinaryFile { get; set; }
        public String Value { get; set; }
        public String Name { get; set; }
        /// <summary>
        /// FileName is used only for Type 1 parts.
        /// </summary>
        public String FileName { get; set; }

        public AddDataMultipart(int Type, String Value, Byte[] BinaryFile, String Name, String FileName)
        {
            this.Type = Type;
            this.Value = Value;
            this.BinaryFile = BinaryFile;
            this.Name = Name;
            this.FileName = FileName;
        }
    }


}
