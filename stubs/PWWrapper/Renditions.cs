// Stand-in for the rendition service client (rendsvcapi.dll; its exports are in Exports.cs). The
// service itself, which renders on other machines, is not rebuilt. Profiles are rows of
// dms_rendprof with the names of their default presentation, rendition, file-name and
// destination options; a folder's default profile is a row of dms_rendproj; a submitted request
// is recorded in dms_rendreq against each of its documents with the options it was given. Nothing
// is rendered. A profile handle is the profile's id; an option is handed out as an atom, a handle
// of its name.
using System;
using System.Collections.Generic;
using System.Data;

namespace PWWrapper
{
    public partial class PWWrapper
    {
        private static readonly Dictionary<IntPtr, string> s_atoms = new Dictionary<IntPtr, string>();
        private static long s_nextAtom;

        public static bool RenditionProfileDefined()
        {
            return ScalarInt("select count(*) from dms_rendprof") > 0;
        }

        /// <summary>
        /// The profiles (those a folder has as its default, unless the folder is -1) with the
        /// properties that the flags ask for: name (1), description (2), id (4).
        /// </summary>
        public static IntPtr RenditionProfiles(uint flags, int projectId)
        {
            return NewBuffer(SelectInto("rendition profile", "select case when @p0 & 1 <> 0 then o_name end as o_name, case when @p0 & 2 <> 0 then o_desc end as o_desc, " +
                "case when @p0 & 4 <> 0 then o_profileno end as o_profileno from dms_rendprof where @p1 = -1 or o_profileno in (select o_profileno from dms_rendproj where o_projectno = @p1) " +
                "order by o_name", (long)flags, projectId), "rendition profile", new[] { null, "o_name", "o_desc", "o_profileno" });
        }

        public static IntPtr RenditionProfileByName(string name)
        {
            return new IntPtr(ScalarInt("select o_profileno from dms_rendprof where lower(o_name) = lower(@p0)", name));
        }

        public static IntPtr RenditionProfileById(int profileId)
        {
            return new IntPtr(ScalarInt("select o_profileno from dms_rendprof where o_profileno = @p0", profileId));
        }

        /// <summary>An atom of one default option of a profile (column o_presentation, o_rendition, o_filename or o_destination); zero when there is none.</summary>
        public static IntPtr RenditionProfileOption(IntPtr profile, string column)
        {
            string name = Convert.ToString(Scalar("select " + column + " from dms_rendprof where o_profileno = @p0", profile.ToInt64()));
            if (string.IsNullOrEmpty(name))
            {
                SetError(ERR_NOT_FOUND);
                return IntPtr.Zero;
            }
            lock (s_atoms)
            {
                IntPtr atom = new IntPtr(++s_nextAtom);
                s_atoms[atom] = name;
                return atom;
            }
        }

        public static string RenditionAtomName(IntPtr atom)
        {
            string name;
            lock (s_atoms)
                if (s_atoms.TryGetValue(atom, out name))
                    return name;
            SetError(ERR_INVALID);
            return null;
        }

        public static bool GetDefaultRenditionProfile(int projectId, out int profileId)
        {
            profileId = ScalarInt("select o_profileno from dms_rendproj where o_projectno = @p0", projectId);
            return profileId > 0 ? Ok() : SetError(ERR_NOT_FOUND, "The folder has no default rendition profile.");
        }

        public static bool SetDefaultRenditionProfile(int projectId, int profileId)
        {
            if (Db == null || !ProjectExists(projectId))
                return false;
            if (RenditionProfileById(profileId) == IntPtr.Zero)
                return SetError(ERR_NOT_FOUND, "No rendition profile " + profileId);
            Execute(Db, "insert or replace into dms_rendproj (o_projectno, o_profileno) values (@p0, @p1)", projectId, profileId);
            return Ok();
        }

        /// <summary>Records a request for each document with the names of the options it was given; a request needs a rendition option.</summary>
        public static bool SubmitRendition(Guid[] documents, int flags, IntPtr presentation, IntPtr rendition, IntPtr fileName, IntPtr destination, string outputFolderPattern)
        {
            if (Db == null)
                return false;
            string renditionName = RenditionAtomName(rendition);
            if (renditionName == null)
                return SetError(ERR_INVALID, "No rendition option.");
            foreach (Guid document in documents)
                if (DocumentRow(document) == null)
                    return false;
            foreach (Guid document in documents)
                Execute(Db, "insert into dms_rendreq (o_docguid, o_flags, o_presentation, o_rendition, o_filename, o_destination, o_outpattern, o_userno, o_credatetime) " +
                    "values (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8)", document.ToString(), flags, RenditionAtomName(presentation), renditionName,
                    RenditionAtomName(fileName), RenditionAtomName(destination), outputFolderPattern ?? "", aaApi_GetCurrentUserId(), Now());
            return Ok();
        }
    }
}
