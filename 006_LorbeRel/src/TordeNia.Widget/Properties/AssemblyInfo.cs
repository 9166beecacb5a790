using System.Reflection;


// Information about this assembly is defined by the following attributes. 
// Change them to the values specific to your project.
[assembly: AssemblyVersion("3.22.3642.0")]
