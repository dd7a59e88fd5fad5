using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Markup;

namespace BelneLia.TorroRex {
    internal class ValvariaCommonAssemblyInfo {
        /// <summary>
        /// Company name string of the product
        /// </summary>
        public const string CompanyName = "Contoso Software, Inc.";

        /// <summary>
        /// Legal trademark string of the product
        /// </summary>
        public const string LegalTrademark = "BelneLia is a registered trademark of Contoso Software, Inc.";

        /// <summary>
        /// Copyright legal string of the product
        /// </summary>
        public const string LegalCopyright = "Copyright © 2020 Contoso Software, Inc.";

        /// <summary>
        /// Product name string of the product
        /// </summary>
        public const string ProductName = "Contoso Assay Management";

        /// <summary>
        /// Version number string of the product
        /// </summary>
        public const string AssemblyVersion = "7.0.0.389";

        /// <summary>
        /// Version number string of the file
        /// </summary>
        public const string FileNumberVersion = "7.0.0.389";

        /// <summary>
        /// ixreRioVersion string of the product
        /// </summary>
        public const string ixreRioVersion = "V12";

        //Three labels below are empty because we can not assure the unique of it in assembly level.
        public const string AssemblyName = "";
        public const string AssemblyTitle = "";
        public const string AssemblyDescription = "";

        /// <summary>
        /// Product name + ixreRioVersion
        /// </summary>
        public const string AssemblyProductWithVersion = (ProductName + " " + ixreRioVersion);

        /// <summary>
        /// Used for build copyright from
        /// </summary>
        public const short AssemblyCopyrightFrom = 2013;

        /// <summary>
        /// Used for build copyright to
        /// </summary>
        public const short AssemblyCopyrightTo = 2020;

        // ReSharper disable InconsistentNaming

        /// <summary>
        /// Used for build copyright from word
        /// </summary>
        public const string AssemblyCopyrightFrom_string = "2013";

        /// <summary>
        /// Used for build copyright to word
        /// </summary>
        public const string AssemblyCopyrightTo_string = "2020";

        // ReSharper restore InconsistentNaming
    }
}
