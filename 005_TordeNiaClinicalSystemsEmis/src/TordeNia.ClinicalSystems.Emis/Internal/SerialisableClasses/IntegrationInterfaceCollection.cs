namespace TordeNia.ClinicalSystems.Emis.Internal.SerialisableClasses
{

}
