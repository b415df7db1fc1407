/*
 * Saves and loads save objects as AES-encrypted JSON files under Unity's persistent data folder. A
 * save is written in two steps: PrepareSaveFile serializes and encrypts into a ".temp" sibling
 * file, then WriteSaveFile swaps that file into place and keeps the previous contents as ".bac".
 * Loading tries the main file, then the backup, and otherwise can build and initialize a fresh
 * save. GetFileInfo builds the paths the other methods read from SaveFileInfo, and encryption and
 * decryption share one AES provider.
 */
using System;
using UnityEngine;
using System.IO;
using System.Security.Cryptography;
using System.Text;

public class PCSaveService : ISaveService
{
    SaveManager _saveManager;

    /// <summary>
    /// AES-256 in CBC mode with PKCS7 padding; the key must be 32 bytes and the IV 16 bytes to
    /// match KeySize and BlockSize, and both stay fixed so files written earlier still decrypt.
    /// </summary>
    public AesCryptoServiceProvider AEScryptoProvider { get; } = new AesCryptoServiceProvider
    {
        BlockSize = 128,
        KeySize = 256,
        Key = Encoding.ASCII.GetBytes("PLACEHOLDER_AES_KEY_32_BYTES_XXX"),
        IV = Encoding.ASCII.GetBytes("PLACEHOLDER_IV16"),
        Mode = CipherMode.CBC,
        Padding = PaddingMode.PKCS7,
    };

    public string LocalDirectory => $"Saves/Local";
    public string RemoteDirectory => $"Saves/Remote";

    public PCSaveService(SaveManager saveManager)
    {
        _saveManager = saveManager;
    }

    public void OnStart()
    { }

    public void PrepareSaveFile(SaveBase saveData)
    {
        string path = saveData.FileInfo.path;
        byte[] saveBytes;

        try
        {
            Directory.CreateDirectory(saveData.FileInfo.directory);
        }
        catch (Exception e)
        {
            Debug.LogError($"Couldn't create directory in {saveData.FileInfo.directory}! Exception: {e}");
            return;
        }

        try
        {
            // The target must exist before WriteSaveFile runs, because File.Replace throws when
            // the destination file is missing.
            if (File.Exists(path) == false)
            {
                using var _ = File.Create(path);
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"Couldn't create save file in {path}! Exception: {e}");
            return;
        }

        try
        {
            saveBytes = AESEncryption(JsonUtility.ToJson(saveData));
        }
        catch (Exception e)
        {
            Debug.LogError($"Couldn't encrypt save in {path}! Exception: {e}");
            return;
        }

        try
        {
            // WriteThrough asks the OS to push the bytes to disk before the later replace relies
            // on them.
            using var stream = File.Create(path + ".temp", 4096, FileOptions.WriteThrough);
            stream.Write(saveBytes, 0, saveBytes.Length);
        }
        catch (Exception e)
        {
            Debug.LogError($"Couldn't write temporary save file in {path}! Exception: {e}");
        }
    }

    public void WriteSaveFile(SaveBase saveData)
    {
        string path = saveData.FileInfo.path;

        try
        {
            // Must follow a successful PrepareSaveFile; without a ".temp" file this throws and is
            // only logged, leaving the old save untouched.
            File.Replace(path + ".temp", path, path + ".bac");
        }
        catch (Exception e)
        {
            Debug.LogError($"Couldn't write save file in {path}! Exception: {e}");
        }
    }

    /// <summary>
    /// Returns true only when the main file or the backup decrypted and parsed; a wrong key or
    /// corrupt bytes throws in decryption and falls through to the backup.
    /// </summary>
    public bool LoadSaveFile<T>(SaveFileInfo fileInfo, out T saveData, bool initialize = true, bool instantiateIfMissing = true) where T : SaveBase
    {
        try
        {
            if (File.Exists(fileInfo.path)
                && LoadSave(AESDecryption(File.ReadAllBytes(fileInfo.path)), fileInfo, out saveData, initialize))
                return true;
        }
        catch (Exception e)
        {
            Debug.LogError($"Couldn't load save file of {typeof(T)}! Exception: {e}");
        }
        try
        {
            if (File.Exists(fileInfo.path + ".bac")
                && LoadSave(AESDecryption(File.ReadAllBytes(fileInfo.path + ".bac")), fileInfo, out saveData, initialize))
                return true;
        }
        catch (Exception e)
        {
            Debug.LogError($"Couldn't load backup save file of {typeof(T)}! Exception: {e}");
        }

        // With instantiation allowed, the caller still gets false but receives a new, optionally
        // initialized save.
        if (instantiateIfMissing == false)
        {
            saveData = null;
            return false;
        }

        saveData = InstantiateSave<T>();

        if (initialize)
            saveData.Initialize(_saveManager, fileInfo);

        return false;
    }

    public bool LoadSave<T>(string data, SaveFileInfo fileInfo, out T saveData, bool initialize = true) where T : SaveBase
    {
        saveData = JsonUtility.FromJson<T>(data);

        // A null result from JsonUtility counts as a failed load, so LoadSaveFile moves on to the
        // backup.
        if (saveData == null)
        {
            Debug.LogError("Unable to read " + typeof(T) + " JSON");
            return false;
        }

        if (initialize)
            saveData.Initialize(_saveManager, fileInfo);

        return true;
    }

    public SaveFileInfo GetFileInfo(string fileDirectory, string fileName, int index = -1)
    {
        string loadPath = Application.persistentDataPath + "/" + fileDirectory;
        // For example, "Saves/Local", "slot", 2 gives <persistent>/Saves/Local/slot_2.json, while
        // index -1 gives slot.json.
        string path = loadPath + "/" + fileName + (index == -1 ? "" : $"_{index}") + ".json";
        SaveFileInfo fileInfo = new SaveFileInfo(loadPath, path, index);

        return fileInfo;
    }

    public byte[] AESEncryption(string dataText)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(dataText);

        return AEScryptoProvider.CreateEncryptor(AEScryptoProvider.Key, AEScryptoProvider.IV).TransformFinalBlock(bytes, 0, bytes.Length);
    }

    public string AESDecryption(byte[] data)
    {
        // The parameterless overload uses the provider's own Key and IV, the same pair the
        // encryptor is given explicitly.
        ICryptoTransform cryptoTransform = AEScryptoProvider.CreateDecryptor();

        byte[] decryptedBytes = cryptoTransform.TransformFinalBlock(data, 0, data.Length);

        return Encoding.UTF8.GetString(decryptedBytes);
    }

    public void DeleteSaveDirectory(string directoryPath)
    {
        string path = Application.persistentDataPath + "/" + directoryPath;

        try
        {
            // Deletes recursively, removing main, backup and temp files alike.
            if (Directory.Exists(path))
                Directory.Delete(path, true);
        }
        catch (Exception e)
        {
            Debug.LogError($"Couldn't delete directory: {path}. Exception: {e}");
        }
    }

    public T InstantiateSave<T>() where T : SaveBase
    {
        // Requires T to have a public constructor taking a single bool, which receives true.
        return Activator.CreateInstance(typeof(T), new object[] { true }) as T;
    }

    public T InstantiateSave<T>(params object[] args) where T : SaveBase
    {
        return Activator.CreateInstance(typeof(T), args) as T;
    }
}
