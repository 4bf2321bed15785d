/*
 * Converts a numeric access mask into a permission string for a cmdlet caller. ProcessRecord first
 * checks that a datasource is active. It then passes MaskValue and AccessType to the static
 * ConvertMaskToString, which looks the value up in a fixed table, and writes the resulting string
 * to the pipeline. AccessType changes the result only for mask 65535. A mask that is not in the
 * table comes back as its decimal text.
 */
using System;
using System.Management.Automation;
using System.Text;

namespace DALVERIO
{
    /// <summary>
    /// Exposed as Convert-PWAccessMaskToString. AccessType can be bound from the pipeline by value,
    /// while MaskValue must be given by name or position.
    /// </summary>
    [Cmdlet(VerbsData.Convert, "PWAccessMaskToString")]
    public class ConvertPWAccessMaskToString : PSCmdlet
    {
        /// <summary>
        /// ValidateSet allows only Folder or Document, in any letter case, so the lower-cased
        /// comparison in ConvertMaskToString sees either "folder" or "document".
        /// </summary>
        [ValidateSet("Folder", "Document", IgnoreCase = true)]
        [Parameter(HelpMessage="Type of access control item. (Folder/Document).",Position = 0, Mandatory = true, ValueFromPipeline = true)]
        public string AccessType { get; set; }

        /// <summary>
        /// The parameter is typed uint, so a negative number fails at parameter binding, before
        /// ProcessRecord runs.
        /// </summary>
        [Parameter(HelpMessage="Access Mask value to get string version of.", Position = 1, Mandatory = true, ValueFromPipeline = false)]
        public uint MaskValue { get; set; }

        /// <summary>
        /// Runs once per pipeline input. The datasource check repeats for every record; when it
        /// fails, it writes a non-terminating error and skips only that record.
        /// </summary>
        protected override void ProcessRecord()
        {
            // The active datasource name is read into this 128-character buffer only to test for a
            // login; the name is not used afterwards.
            StringBuilder diskPath = new StringBuilder(128);
            if (!PWWrapper.aaApi_GetActiveDatasourceName(diskPath, 128))
            {
                Exception ex = new Exception("Not currently logged into a ProjectWise datasource.");
                WriteError(new ErrorRecord(ex, "Not currently logged into a ProjectWise datasource.", ErrorCategory.NotSpecified, "ProjectWise Login"));
                return;
            }
            string permissions = ConvertMaskToString(MaskValue, AccessType);
            // Writes exactly one string per record, because ConvertMaskToString assigns a non-null
            // string on every path.
            WriteObject(permissions);
        }

        /// <summary>
        /// This function converts an access mask value to its corresponding string equivalent.
        /// </summary>
        /// <param name="piMask">Access mask value to test.</param>
        /// <param name="sType">Type of access mask, Folder/Document.</param>
        public static string ConvertMaskToString(uint piMask, string sType)
        {
            // Every case below, including the default, assigns sMaskString, so this empty initial
            // value is never returned.
            string sMaskString = string.Empty;
            // Matching is on the exact whole value, not on separate bits. For example, 7 yields
            // "-P--rw-----", but 3 is not listed, so it falls to the default and yields "3". Every
            // listed result except "NA" is eleven characters long, with dashes filling the unused
            // positions.
            switch (piMask)
            {
                case 0:
                    {
                        sMaskString = "NA";
                    }
                    break;
                case 4:
                    {
                        sMaskString = "----r------";
                    }
                    break;
                case 5:
                    {
                        sMaskString = "-P--r------";
                    }
                    break;
                case 6:
                    {
                        sMaskString = "----rw-----";
                    }
                    break;
                case 7:
                    {
                        sMaskString = "-P--rw-----";
                    }
                    break;
                case 20:
                    {
                        sMaskString = "----r--R---";
                    }
                    break;
                case 28:
                    {
                        sMaskString = "----r--RW--";
                    }
                    break;
                case 30:
                    {
                        sMaskString = "----rw-RW--";
                    }
                    break;
                case 36:
                    {
                        sMaskString = "--C-r------";
                    }
                    break;
                case 37:
                    {
                        sMaskString = "-PC-r------";
                    }
                    break;
                case 38:
                    {
                        sMaskString = "--C-rw-----";
                    }
                    break;
                case 39:
                    {
                        sMaskString = "-PC-rw-----";
                    }
                    break;
                case 62:
                    {
                        sMaskString = "--C-rw-RW--";
                    }
                    break;
                case 71:
                    {
                        sMaskString = "-P-Drw-----";
                    }
                    break;
                case 94:
                    {
                        sMaskString = "---Drw-RW--";
                    }
                    break;
                case 102:
                    {
                        sMaskString = "--CDrw-----";
                    }
                    break;
                case 103:
                    {
                        sMaskString = "-PCDrw-----";
                    }
                    break;
                case 126:
                    {
                        sMaskString = "--CDrw-RW--";
                    }
                    break;
                case 127:
                    {
                        sMaskString = "-PCDrw-RW--";
                    }
                    break;
                case 132:
                    {
                        sMaskString = "----r----f-";
                    }
                    break;
                case 134:
                    {
                        sMaskString = "----rw---f-";
                    }
                    break;
                case 148:
                    {
                        sMaskString = "----r--R-f-";
                    }
                    break;
                case 156:
                    {
                        sMaskString = "----r--RWf-";
                    }
                    break;
                case 158:
                    {
                        sMaskString = "----rw-RWf-";
                    }
                    break;
                case 222:
                    {
                        sMaskString = "---Drw-RWf-";
                    }
                    break;
                case 254:
                    {
                        sMaskString = "--CDrw-RWf-";
                    }
                    break;
                case 255:
                    {
                        sMaskString = "-PCDrw-RWf-";
                    }
                    break;
                case 382:
                    {
                        sMaskString = "--CDrwSRW--";
                    }
                    break;
                case 510:
                    {
                        sMaskString = "--CDrwSRWf-";
                    }
                    break;
                case 511:
                    {
                        sMaskString = "-PCDrwSRWf-";
                    }
                    break;
                // 65535 is the only value whose text depends on sType. ToLower is called on sType
                // only in this case, so sType must be non-null when the mask is 65535; for all
                // other masks it is never read.
                case 65535:
                    {
                        switch (sType.ToLower())
                        {
                            // For "folder", the last five positions stay dashes. "document", or
                            // any other type string, reaches the default branch and gets the
                            // longer string.
                            case "folder":
                                {
                                    sMaskString = "FPCDrw-----";//Folders don't have s/S permission.
                                }
                                break;
                            default:
                                {
                                    sMaskString = "FPCDrwSRWf-";
                                }
                                break;
                        }
                    }
                    break;
                default:
                    {
                        // An unlisted mask comes back as plain decimal digits; for example, 8
                        // becomes "8". Table results always contain a letter or dash, so callers
                        // can tell the two kinds of result apart.
                        sMaskString = piMask.ToString();
                    }
                    break;
            }
            return sMaskString;
        }
    }
}
