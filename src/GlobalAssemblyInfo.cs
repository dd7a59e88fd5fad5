using System.Reflection;
using System.Runtime.InteropServices;

// General Information about an assembly is controlled through the following 
// set of attributes. Change these attribute values to modify the information
// associated with an assembly.
[assembly: AssemblyConfiguration("Release")]
[assembly: AssemblyCompany("Example Corp.")]
[assembly: AssemblyProduct("Feedstock Assay Management")]
[assembly: AssemblyCopyright("Copyright © Example Corp. 2014")]
[assembly: AssemblyCulture("")]

[assembly: AssemblyDescription("Feedstock Assay Management")]
[assembly: AssemblyTitle("Feedstock Assay Management")]

// Setting ComVisible to false makes the types in this assembly not visible 
// to COM components.  If you need to access a type in this assembly from 
// COM, set the ComVisible attribute to true on that type.
[assembly: ComVisible(false)]

// The following GUID is for the ID of the typelib if this project is exposed to COM
[assembly: Guid("DB24B65C-E538-4126-8B21-5F7A204E677E")]

// Version information for an assembly consists of the following four values:
//
//      Major Version
//      Minor Version 
//      Build Number
//      Revision
//
[assembly: AssemblyVersion("7.0.0.389")]
[assembly: AssemblyFileVersion("7.0.0.389")]
[assembly: AssemblyInformationalVersion("7.0.0.389")]
