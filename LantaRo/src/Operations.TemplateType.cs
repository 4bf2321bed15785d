/*
 * Template kinds nested inside Operations; NoTemplate is first, so it is the enum's default value
 * of zero.
 */
using System.Net.Http;
using Newtonsoft.Json;
using WSGSharp;
using BRIRIBEX.Model.Enum;
using Microsoft.WindowsAzure.Storage.Blob;
using BRIRIBEX.Audit;

namespace LantaRo
{
    public partial class Operations
    {
        
        public enum TemplateType
        {
            NoTemplate,
            ForwardIncoming,
            CopyIncoming,
            CopyOutgoing,
            NewVersion
        }
    }
}
