/*
 * Describes one update package in one of two ways. For an installer executable, the caller
 * supplies the values. For an .msp patch, they are read from the patch database through
 * PatchPackage. For patches, the metadata and sequence tables are required. Two custom tables are
 * read only when present, and a failure inside either of them is swallowed. Every property except
 * DescriptionURL is read-only after construction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Deployment.WindowsInstaller.Package;

namespace QuadaRo.Updates
{
    public class UpdateFileInfo
    {
        #region constructors
        /// <summary>
        /// Checks only the extension. FileInfo.Length throws if the file does not exist.
        /// TargetProductCode is set equal to updateCode. Removable stays false and RegisterVersions
        /// stays null.
        /// </summary>
        public UpdateFileInfo(string packagePath,
            string displayName,
            DateTime deployed,
            Guid updateCode,
            string version,
            string descriptionURL)
        {
            // GetExtension includes the dot, so EndsWith matches ".exe" in any case.
            if (!System.IO.Path.GetExtension(packagePath).EndsWith("exe", StringComparison.OrdinalIgnoreCase))
                throw new Exception("Not an install file");

            FileInfo info = new FileInfo(packagePath);
            Size = info.Length;
            Deployed = deployed;
            UpdateCode = updateCode;
            DisplayName = displayName;
            TargetProductCode = updateCode;
            Sequence = new Version(version);
            // A null or malformed URL throws inside the try, so DescriptionURL stays null.
            try
            {
                DescriptionURL = new Uri(descriptionURL);
            }
            catch
            {
            }
            Path = packagePath;
            // The revision is the fourth component, so "10.0.1234.56" gives 56. A version with
            // fewer than four components gives -1.
            RTMBuild = Sequence.Revision;
            Version = version;
        }
        
        /// <summary>
        /// Missing DisplayName, AllowRemoval or sequence rows make the [0] index throw, and that
        /// exception propagates out of the constructor.
        /// </summary>
        public UpdateFileInfo(string packagePath)
        {
            if (!System.IO.Path.GetExtension(packagePath).EndsWith("msp", StringComparison.OrdinalIgnoreCase))
                throw new Exception("Not a patch file");

            using (PatchPackage patchPackage = new PatchPackage(packagePath))
            {
                Path = packagePath;

                FileInfo info = new FileInfo(packagePath);
                Size = info.Length;

                // Only the first target product code is kept.
                TargetProductCode = new Guid(patchPackage.GetTargetProductCodes()[0]);
                UpdateCode = new Guid(patchPackage.PatchCode);

                IList<string> retVal = patchPackage.ExecuteStringQuery("SELECT Value FROM MsiPatchMetadata WHERE Property='DisplayName'");
                DisplayName = retVal[0];

                IList<int> intVal = patchPackage.ExecuteIntegerQuery("SELECT Value FROM MsiPatchMetadata WHERE Property='AllowRemoval'");
                Removable = intVal[0] != 0;

                retVal = patchPackage.ExecuteStringQuery("SELECT Sequence FROM MsiPatchSequence");
                Sequence = new Version(retVal[0]);

                retVal = patchPackage.ExecuteStringQuery("SELECT Value FROM MsiPatchMetadata WHERE Property='MoreInfoURL'");
                try
                {
                    DescriptionURL = new Uri(retVal[0]);
                }
                catch
                {
                }

                // The rows are read in order as version, RTM build and deployed date. When there
                // are more than three rows, the last row's first letter decides IsBad: 'y' sets
                // true, 'n' sets false, and anything else leaves false. A failure stops the later
                // assignments but keeps the earlier ones.
                if (patchPackage.Tables.Contains("_QuadaRo"))
                {
                    try
                    {
                        retVal = patchPackage.ExecuteStringQuery("SELECT Value FROM _QuadaRo");
                        Version = retVal[0];
                        RTMBuild = int.Parse(retVal[1]);
                        // A null format provider means the date is parsed with the current
                        // culture.
                        Deployed = DateTime.Parse(retVal[2], null);
                        if (retVal.Count > 3)
                        {
                            char isBad = retVal[retVal.Count - 1].ToLower()[0];
                            if (isBad == 'y')
                                IsBad = true;
                            else if (isBad == 'n')
                                IsBad = false;
                        }
                    }
                    catch
                    {
                    }
                }
                // Each returned value is parsed as a Version. If a parse fails, the list keeps
                // only the entries parsed before that value.
                if (patchPackage.Tables.Contains("_QuadaRoCOMReg"))
                {
                    try
                    {
                        retVal = patchPackage.ExecuteStringQuery("SELECT * FROM _QuadaRoCOMReg");
                        RegisterVersions = new List<Version>();
                        foreach (var verString in retVal)
                        {
                            RegisterVersions.Add(new Version(verString));
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }
        #endregion

        #region public properties
        public DateTime Deployed { get; private set; }
        public Guid TargetProductCode { get; private set; }
        public Guid UpdateCode { get; private set; }
        public string DisplayName { get; private set; }
        public bool Removable { get; private set; }
        public Version Sequence { get; private set; }
        public Uri DescriptionURL { get; set; }
        public string Path { get; private set; }
        public long Size { get; private set; }
        public int RTMBuild { get; private set; }
        public string Version { get; private set; }
        public List<Version> RegisterVersions { get; private set; }
        private bool isBad = false;
        public bool IsBad { get { return isBad; } private set { isBad = value; } }
        #endregion

        /// <summary>
        /// Size, Deployed, IsBad and RegisterVersions are not included in this text.
        /// </summary>
        public override string ToString()
        {
            string info = string.Format("Name: {0},\nUpdate Code: {1},\nTarget Code: {2},\nRemovable: {3},\nSequence: {4},\nDescription URL: {5},\nPath: {6},\nRTMBuild: {7},\nVersion: {8}",
                DisplayName, UpdateCode, TargetProductCode, Removable, Sequence, DescriptionURL, Path, RTMBuild, Version);
            return info;
        }
    }
}
