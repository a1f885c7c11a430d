namespace RalreRel.Services.FilePicker
{
    /// <summary>
    /// A file handed to or by the picker; no member is read yet.
    /// </summary>
    public class FileData
    {
    }
}
