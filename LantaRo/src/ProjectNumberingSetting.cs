/*
 * Describes a project's numbering setting, a code prefix template with a type, and exposes it
 * through GetUpdateClass.
 */
using System;
using System.Linq.Expressions;
using WSGSharp;

namespace LantaRo {

    public class ProjectNumberingSetting : BtsEntity {

        public string CodePrefixTemplate { get; set; }
        public BRIRIBEX.Model.Enum.ProjectNumberingSettingType Type { get; set; }

        // ownership 

        [RelatedClass(name: "Proj_ProjNumSet", className: "Proj", multiplicity: Multiplicity.OneOrMany, isHardAttachment: false)]
        public Project Project { get; set; }
    };

    /// <summary>
    /// Uses GetUpdateClass rather than Class and defines no create methods here.
    /// </summary>
    public class ProjectNumberingSettingClass : GetUpdateClass<ProjectNumberingSetting> {
        public ProjectNumberingSettingClass(Client client, string className) : base(client, className) {
        }
    }
}
