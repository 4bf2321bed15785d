/*
 * Entity for a package folder, holding its name and folder type.
 */
using System;
using BRIRIBEX.Model.Enum;


using WSGSharp;
namespace LantaRo
{
	public class Folder : BtsEntity
	{
		public string            Name                      {get;set;}
		public PackageFolderType Type                      {get;set;}
	}

}
