/*
 * Holds one image's bytes. They are read from the images cache directory if the file is there;
 * otherwise they are downloaded and written there.
 */
using UnityEngine;
using UnityEngine.Networking;

using System.Threading.Tasks;
using System.IO;

public class CatalogImage
{
    public byte[] Binary { get => _binary; }
    public int Size { get => _sizeBytes; }

    //Подгрузится с сервера либо из кеша
    private byte[] _binary;
    private int _sizeBytes = 0;
    private string _url = string.Empty;
    private string _idInCache = string.Empty;

    public CatalogImage(CloudEntity.ContentData contentData) {
        _url = contentData.url;
        _sizeBytes = contentData.size;
        // A URL ending in /img/logo.png gives logo.png. A null URL gives an empty id.
        _idInCache = Path.GetFileName(_url) ?? "";
    }
    public CatalogImage(string url) {
        _url = url;
        _idInCache = Path.GetFileName(_url) ?? "";
    }

    public async Task RestoreFromRemote(IProgressView progressHandler)
    {
        if (AlliveInCache())
        {
            await RestoreFromCache();
            return;
        }

        //Если файла нет в кеше - то скачает в него есть надо
        UnityWebRequest imageWebRequest = RequestFabric.GetFileRequest(_url);
        progressHandler?.SetProgressObjectName("Image:\n" + _idInCache);

        byte[] binary = await RequestExecuter.RunGetFile(imageWebRequest, progressHandler);
        // A null download leaves _binary unchanged, which is null if nothing was loaded before.
        if(binary != null) {
            _binary = binary;
            File.WriteAllBytes(Path.Combine(Catalog.Cache_ImagesDirectoryPath, _idInCache), binary);
        }
    }

    public async Task RestoreFromCache()
    {
        // An empty id gives an empty array. A missing file makes ReadAllBytes throw.
        if (!string.IsNullOrEmpty(_idInCache))
            _binary = File.ReadAllBytes(Path.Combine(Catalog.Cache_ImagesDirectoryPath, _idInCache));
        else
            _binary = new byte[]{};
    }

    /// <summary>
    /// With an empty id the path is the directory itself, and File.Exists returns false for it.
    /// </summary>
    public bool AlliveInCache() => File.Exists(Path.Combine(Catalog.Cache_ImagesDirectoryPath, _idInCache));
}
