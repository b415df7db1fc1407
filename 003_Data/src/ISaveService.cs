/// <summary>
/// Platform file layer the SaveManager writes and reads its saves through. A save is written in
/// two steps: PrepareSaveFile stores the new content beside the file, WriteSaveFile swaps it in and
/// keeps the previous file as a backup that LoadSaveFile falls back to.
/// </summary>
public interface ISaveService
{
    /// <summary>
    /// Folder, relative to the persistent data path, of the data kept on this machine only.
    /// </summary>
    string LocalDirectory { get; }

    /// <summary>
    /// Folder, relative to the persistent data path, of the progress saves; each save slot has a
    /// numbered subfolder.
    /// </summary>
    string RemoteDirectory { get; }

    void OnStart();

    void PrepareSaveFile(SaveBase saveData);

    void WriteSaveFile(SaveBase saveData);

    /// <summary>
    /// Returns true only when the file (or its backup) was read. On false, saveData is a fresh
    /// save when instantiateIfMissing is set, otherwise null.
    /// </summary>
    bool LoadSaveFile<T>(SaveFileInfo fileInfo, out T saveData, bool initialize = true, bool instantiateIfMissing = true) where T : SaveBase;

    /// <summary>
    /// An index of -1 leaves the number out of the file name.
    /// </summary>
    SaveFileInfo GetFileInfo(string fileDirectory, string fileName, int index = -1);

    void DeleteSaveDirectory(string directoryPath);

    /// <summary>
    /// A fresh save built through its (bool instance) constructor.
    /// </summary>
    T InstantiateSave<T>() where T : SaveBase;
}
