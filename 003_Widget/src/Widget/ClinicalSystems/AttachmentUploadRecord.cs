/*
 * Immutable pair of an attachment's file name and its full path, both fixed by the constructor.
 */
namespace TordeNia.Widget.ClinicalSystems
{
    public readonly struct AttachmentUploadRecord
    {
        public AttachmentUploadRecord(string fileName, string fullPath)
        {
            FileName = fileName;
            FullPath = fullPath;
        }

        public string FileName{ get; }
        
        public string FullPath { get; }
    }
}
