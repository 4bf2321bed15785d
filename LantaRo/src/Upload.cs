/*
 * Pairs an upload Uri and file name with its File. FileId reads File.Id, so File must be set
 * first, and assigning FileId throws; JsonIgnore keeps FileId out of JSON.
 */
using Newtonsoft.Json;
using System;
using WSGSharp;

namespace LantaRo
{
    public class Upload : BtsEntity
    {
        public string Uri { get; set; }
        public string FileName { get; set; }
        [JsonIgnore]
        public Guid FileId
        {
            get
            {
                return File.Id;
            }
            set
            {
                throw new Exception("FileId setter not supported");
            }
        }
        public File File { get; set; }
    }
}
