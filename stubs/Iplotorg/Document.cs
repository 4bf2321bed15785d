// Stand-in for the plot organizer (Iplotorg.Document, a COM object of an outside product): only the
// members the module calls. The organizer itself is not rebuilt. A plot set is a document of the
// datasource whose file lists its plots, one a line: name, data type (the plotted file's
// extension), folder id, document id and settings file, separated by tabs. Its login checks the
// account against the datasource and then works in the caller's session. CreatePDF writes a
// one-page PDF that lists the plots; nothing is rendered. A failure throws, as a COM call does,
// and GetLastErrorDescription tells why.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using static PWWrapper.PWWrapper;

namespace Iplotorg
{
    public class Document
    {
        private string m_name;
        private int m_projectId, m_documentId;
        private readonly List<string[]> m_plots = new List<string[]>();
        private bool m_modified, m_loggedIn;
        private string m_lastError = string.Empty;

        private void Check(bool ok, string what)
        {
            if (ok)
                return;
            m_lastError = string.Format("{0}: {1}", what, aaApi_GetMessageByErrorId(aaApi_GetLastErrorId()));
            throw new InvalidOperationException(m_lastError);
        }

        public string GetLastErrorDescription()
        {
            return m_lastError;
        }

        /// <summary>Checks the account against the datasource; the caller's session stays the current one.</summary>
        public void ProjectWiseLogin(string datasource, string user, string password)
        {
            IntPtr caller = IntPtr.Zero, own = IntPtr.Zero;
            // A failed login leaves the caller's session the current one.
            Check(aaApi_GetCurrentSession(ref caller) && aaApi_AdminLogin(DataSourceType.ALL_DATASOURCES, datasource, user, password), "Login to " + datasource);
            aaApi_GetCurrentSession(ref own);
            aaApi_SetCurrentSession(caller);
            m_loggedIn = aaApi_LogoutByHandle(own);
        }

        public void SetPlotSetName(string name)
        {
            m_name = name;
            m_modified = true;
        }

        public void ProjectWiseOpenPlotSet(int projectId, int documentId, bool readOnly)
        {
            Check(m_loggedIn, "Not logged in");
            StringBuilder copy = new StringBuilder(1024);
            Check(aaApi_CopyOutDocument(projectId, documentId, null, copy, copy.Capacity), "Open plot set");
            ClosePlotSet();
            m_plots.AddRange(File.ReadAllLines(copy.ToString()).Where(line => line.Length > 0).Select(line => line.Split('\t')));
            m_name = Path.GetFileName(copy.ToString());
            m_projectId = projectId;
            m_documentId = documentId;
        }

        public int NumPlots()
        {
            return m_plots.Count;
        }

        private string[] Plot(int index)
        {
            if (index < 0 || index >= m_plots.Count)
                Check(false, "No plot " + index);
            return m_plots[index];
        }

        public string GetPlotName(int index)
        {
            return Plot(index)[0];
        }

        public string GetPlotDataType(int index)
        {
            return Plot(index)[1];
        }

        public bool IsPlotSetModified()
        {
            return m_modified;
        }

        public void ProjectWiseAddPlot(int projectId, int documentId, string name, string settingsFile)
        {
            Check(aaApi_SelectDocument(projectId, documentId) == 1, "Plot document");
            string type = Path.GetExtension(aaApi_GetDocumentStringProperty(DocumentProperty.FileName, 0)).TrimStart('.').ToUpperInvariant();
            m_plots.Add(new[] { name, type, projectId.ToString(CultureInfo.InvariantCulture), documentId.ToString(CultureInfo.InvariantCulture), settingsFile ?? string.Empty });
            m_modified = true;
        }

        /// <summary>Gives the plots first to last the settings file.</summary>
        public void ApplySettings(int first, int last, string settingsFile)
        {
            for (int i = first; i <= last; i++)
                Plot(i)[4] = settingsFile;
            m_modified = true;
        }

        /// <summary>Writes the plot set to the working folder and stores it in the folder: as a new document, or into the open one.</summary>
        public void ProjectWiseSavePlotSet(int projectId, out string path)
        {
            Check(m_loggedIn && !string.IsNullOrEmpty(m_name) && aaApi_SelectProject(projectId) == 1, "Save plot set");
            path = Path.Combine(aaApi_GetWorkingDirectory(), aaApi_GetProjectStringProperty(ProjectProperty.CodeName, 0), m_name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, m_plots.Select(plot => string.Join("\t", plot)));
            if (m_documentId > 0 && m_projectId == projectId)
                Check(aaApi_ChangeDocumentFile(projectId, m_documentId, path), "Save plot set");
            else
            {
                int documentId = 0, attributes = 0;
                Check(aaApi_CreateDocument(ref documentId, projectId, 0, 0, DocumentType.Document, 0, 0, 0, path, m_name, m_name, string.Empty,
                    string.Empty, false, DocumentCreationFlag.NONE, null, 0, ref attributes), "Save plot set");
                m_projectId = projectId;
                m_documentId = documentId;
            }
            m_modified = false;
        }

        public void ClosePlotSet()
        {
            m_plots.Clear();
            m_name = null;
            m_projectId = m_documentId = 0;
            m_modified = false;
        }

        /// <summary>A one-page PDF that lists the plots of the open set, name and data type a line.</summary>
        public void CreatePDF(bool printToPlotter, string reserved, string path)
        {
            Check(m_documentId > 0, "No plot set is open");
            StringBuilder text = new StringBuilder("BT /F1 11 Tf 50 800 Td 14 TL (" + Escape(m_name) + ") Tj");
            foreach (string[] plot in m_plots)
                text.Append(" T* (" + Escape(plot[0] + "  " + plot[1]) + ") Tj");
            text.Append(" ET");
            string[] objects =
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
                "<< /Length " + text.Length + " >>\nstream\n" + text + "\nendstream",
            };
            StringBuilder pdf = new StringBuilder("%PDF-1.4\n");
            List<int> offsets = new List<int>();
            for (int i = 0; i < objects.Length; i++)
            {
                offsets.Add(pdf.Length);
                pdf.AppendFormat("{0} 0 obj\n{1}\nendobj\n", i + 1, objects[i]);
            }
            int xref = pdf.Length;
            pdf.AppendFormat("xref\n0 {0}\n0000000000 65535 f \n", objects.Length + 1);
            offsets.ForEach(offset => pdf.AppendFormat("{0:D10} 00000 n \n", offset));
            pdf.AppendFormat("trailer\n<< /Size {0} /Root 1 0 R >>\nstartxref\n{1}\n%%EOF\n", objects.Length + 1, xref);
            File.WriteAllText(path, pdf.ToString(), Encoding.Latin1);
        }

        private static string Escape(string text)
        {
            return new string((text ?? string.Empty).Select(c => c < 32 || c > 255 ? '?' : c).ToArray()).Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
        }
    }
}
