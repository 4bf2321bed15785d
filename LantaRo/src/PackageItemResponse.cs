/*
 * Holds a response comment and an optional commit timestamp.
 */
using System;
using WSGSharp;

namespace LantaRo
{
    public class PackageItemResponse : BtsEntity
    {
        public string Comment { get; set; }
        public DateTime? CommitedDate { get; set; }
    };
}
