/*
 * Platform file contract that picks a file as a string, saves FileData, and opens a file from a
 * string or FileData.
 */
using System.Threading.Tasks;

namespace RalreRel.Services.FilePicker
{
    public interface IFilePicker
    {
        Task<string> PickFile ();

        Task<bool> SaveFile (FileData fileToSave);

        void OpenFile (string fileToOpen);
        void OpenFile (FileData fileToOpen);
    }
}
