/*
 * Builds a Storage of decoded template texts from three sources: templates bundled in Resources,
 * copies saved under the persistent data path, and a remote server named by a config URL. Load is
 * the full sync: it picks the saved or bundled manifest, downloads templates that are new or whose
 * hash differs, writes them and the remote manifest to disk, then loads every template and blocks
 * until all are added. LoadLocal reads bundled texts only, LoadRemote downloads every listed file
 * as plain text, and UpdateStoragePart refreshes an existing Storage in memory. Paths are laid out
 * as root/Language/file or root/Language/Templates/file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Network;
using RSG;
using ServerData;
using Tools;
using UnityEngine;
using Object = UnityEngine.Object;
using Utils = Assets.Scripts.Common.Utils;

namespace DataManager {
  public class StorageDataManager {
    public const string RESOURCE_PATH = "Storage";
    public const string SAVE_PATH = "Storage";
    public const string TEMPLATES_FOLDER = "Templates";
    public const string CONFIG_FILENAME = "config.json";
    public const int MAX_THREADS = 4;

    StorageDataManager( string language, string internalPath, string externalPath, string remoteConfigUrl ) {
      Language = language;
      InternalPath = internalPath;
      ExternalPath = externalPath;
      RemoteConfigUri = new Uri( remoteConfigUrl );
      RemoteConfigDomain = RemoteConfigUri.GetLeftPart( UriPartial.Authority ) + "/";
    }

    public string Language { get; set; }
    public string InternalPath { get; set; }
    public string ExternalPath { get; set; }
    Uri RemoteConfigUri { get; set; }
    string RemoteConfigDomain { get; set; }
    public Storage Storage { get; private set; }

    public static StorageDataManager CreateDatabase( string url ) {
      StorageDataManager manager = new StorageDataManager("ru",
                                                          RESOURCE_PATH,
                                                          Path.Combine( Application.persistentDataPath, SAVE_PATH ),
                                                          url );
      return manager;
    }

    public static StorageDataManager CreateAndLoadDatabase(string url)
    {
      // Turns a URL built with the default "je" format into the "j" one; LoadRemote then stores
      // each downloaded file as text without Decode.
      string remoteConfigUrl = url.Replace("/je/", "/j/");
      
      return CreateDatabase(remoteConfigUrl).LoadRemote();
    }

    public static StorageDataManager CreateDatabaseFromResources(string url)
    {
      return CreateDatabase(url).LoadLocal();
    }

    public StorageDataManager Load() {
      try {
        ConfigFile localConfig = GetLocalConfig();
        // A null remote config from an empty download leaves the local config as it is.
        ConfigFile remoteConfig = GetRemoteConfig();
        if ( null != remoteConfig ) {
          SaveChanges( localConfig, remoteConfig );
        }
        Storage = CreateStorage( localConfig );
      }
      catch ( Exception e ) {
        // Logging is posted through DoOnMainThread and the exception is then rethrown, so the
        // caller still sees the failure.
        DoOnMainThread.Instance.Invoke(()=> { Debug.LogError(e); });
        throw;
      }
      return this;
    }

    public StorageDataManager LoadLocal()
    {
      try
      {
        ConfigFile localConfig = GetResourceConfig();
        Storage = CreateLocalStorage(localConfig);
      }
      catch (Exception e)
      {
        Debug.LogError(e);
        throw;
      }

      return this;
    }

    StorageDataManager LoadRemote()
    {
      ConfigFile remoteConfig = GetRemoteConfig();
      // A null remote config from an empty download leaves Storage unset.
      if (null != remoteConfig)
      {
        Storage = CreateStorageRemote(remoteConfig);
      }

      return this;
    }

    /// <summary>
    /// Downloads happen first, and the remote manifest is written only after all of them succeed. A
    /// failed download therefore throws before the saved manifest changes, leaving the old one to
    /// describe the disk on the next run, while files already written stay. The bytes are also kept
    /// on each FileInfo so CreateStorage decodes them without rereading.
    /// </summary>
    void SaveChanges( ConfigFile localConfig, ConfigFile remoteConfig ) {
      var newFiles = localConfig.Diff( remoteConfig );
      if ( newFiles.Files.Count > 0 ) {
        CreateExternalDirectiories();

        foreach ( var file in newFiles.Files ) {
          string remoteUrl = RemoteConfigDomain + file.Url;
          var data = DownloadFiles.LoadBinary( remoteUrl );

          string filePath = GetPath( ExternalPath, Path.Combine( TEMPLATES_FOLDER, Path.GetFileName( file.Path ) ) );
          Utils.WriteAllBytes( filePath, data );
          file.FileBinary = data;
        }

        remoteConfig.Save( GetPath( ExternalPath, CONFIG_FILENAME ) );
      }

      localConfig.Add( newFiles );
    }

    public void UpdateStoragePart(string name, Action callback)
    {
      WhenStorageUpdated(name)
        .Then(callback);
    }

    /// <summary>
    /// With a name, only that template is fetched, and only if it is new or its hash differs
    /// locally; with no name every remote template is fetched regardless of hash. Downloads run
    /// synchronously on the calling thread; the texts are then added to Storage through
    /// DoOnMainThread, where the promise resolves. Nothing is written to disk and the saved
    /// manifest is not updated, so a later Load still sees these files as changed.
    /// </summary>
    IPromise WhenStorageUpdated( string name )
    {
      // No Storage yet, or no remote manifest, resolves at once, so the callback still runs.
      if ( null == Storage )
      {
        return Promise.Resolved();
      }

      ConfigFile localConfig = GetLocalConfig();
      ConfigFile remoteConfig = GetRemoteConfig();

      if ( null == remoteConfig )
      {
        return Promise.Resolved();
      }

      List<FileInfo> loadFiles;

      if ( Utils.IsNonEmpty( name ) )
      {
        remoteConfig.Files.RemoveAll( file => file.Name != name );
        ConfigFile diff = localConfig.Diff( remoteConfig );
        loadFiles = diff.Files;
      }
      else
      {
        loadFiles = remoteConfig.Files;
      }

      if ( loadFiles.Count == 0 )
      {
        return Promise.Resolved();
      }

      foreach ( var file in loadFiles )
      {
        string remoteUrl = RemoteConfigDomain + file.Url;
        file.FileBinary = DownloadFiles.LoadBinary( remoteUrl );
      }

      return new Promise( ( resolve, reject ) => { 
        DoOnMainThread.Instance.InvokeAsync( () => { 
          foreach ( var file in loadFiles )
          {
            Storage.AddFileText( file.Name, Decode( file.FileBinary ) );
          }

          resolve();
        } );
      } );
    }

    Storage CreateStorage( ConfigFile config ) {
      Storage data = new Storage();
      int count = 0;

      foreach ( FileInfo info in config.Files ) {
        string path = Path.GetFileNameWithoutExtension( info.Name );

        GetData( info,
                 ( string text ) => {
                   data.AddFileText( path, text );
                   count++;
                 } );
      }

      // Polls every 50 ms until each GetData callback has incremented count. The callbacks are
      // posted through DoOnMainThread, so this must not run on the thread that executes them. A
      // callback that never fires, such as for a missing resource, keeps this loop running
      // forever.
      while ( count < config.Files.Count ) {
        Thread.Sleep( 50 );
      }

      return data;
    }

    Storage CreateLocalStorage(ConfigFile config)
    {
      var storage = new Storage();

      foreach (var file in config.Files)
      {
        var path = GetTemplateResourcePath(file.Path);
        var text = Utils.LoadTextFromResources(path);

        storage.AddFileText(Path.GetFileNameWithoutExtension(file.Name), text);
      }

      return storage;
    }

    string Decode(byte[] bytes)
    {
      return Utils.DecodeCompressedToString(bytes, AesLib.Utility.AES_CIPHER);
    }

    Storage CreateStorageRemote(ConfigFile config)
    {
      var storage = new Storage();

      foreach (var file in config.Files)
      {
        string remoteUrl = RemoteConfigDomain + file.Url;
        string filePath = Path.GetFileNameWithoutExtension(file.Name);

        var data = DownloadFiles.LoadText(remoteUrl);
        storage.AddFileText(filePath, data);
      }

      return storage;
    }

    /// <summary>
    /// Picks the source in order: bytes already downloaded, which are decoded; a bundled template,
    /// read as plain TextAsset text; the saved external copy, read through WaitForThreadTask and
    /// decoded; and, when that copy is missing, the bundled template again.
    /// </summary>
    void GetData( FileInfo info, Action<string> callback ) {
      byte[] binary = info.FileBinary;

      if ( null != binary ) {
        DoOnMainThread.Instance.InvokeAsync( () => {
          callback( Decode( binary ) );
        } );
      }
      else {
        string path = GetTemplatePath( info.Path );
        if ( info.IsInternal ) {
          path = GetTemplateResourcePath( info.Path );
          DoOnMainThread.Instance.Invoke( LoadAsync( path, callback ) );
        }
        else {
          if ( File.Exists( path ) ) {
            // The lambda takes bytes, so this binds to the file-reading LoadAsync overload rather
            // than the Resources one.
            DoOnMainThread.Instance.Invoke( LoadAsync( path,
                                                       result => {
                                                         callback( Decode( result ) );
                                                       } ) );
          }
          else {
            path = GetTemplateResourcePath( info.Path );
            DoOnMainThread.Instance.Invoke( LoadAsync( path, callback ) );
          }
        }
      }
    }

    IEnumerator LoadAsync( string path, Action<byte[]> callback ) {
      yield return new WaitForThreadTask( () => {
        byte[] binary = File.ReadAllBytes( path );

        DoOnMainThread.Instance.InvokeAsync( () => {
          callback( binary );
        } );
      } );
    }

    IEnumerator LoadAsync( string path, Action<string> callback ) {
      ResourceRequest request = Resources.LoadAsync( path );
      while ( request.isDone == false ) {
        yield return null;
      }

      // Throws if the resource is missing or not a TextAsset, in which case the callback never
      // runs.
      callback( ( request.asset as TextAsset ).text );
    }

    void CreateExternalDirectiories()
    {
      string path = CreateDirectory(ExternalPath);
      path = CreateDirectory(Path.Combine(path, Language));
      CreateDirectory(Path.Combine(path, TEMPLATES_FOLDER));
    }

    string CreateDirectory(string path)
    {
      if (!Directory.Exists(path))
      {
        Directory.CreateDirectory(path);
      }

      return path;
    }

    ConfigFile GetLocalConfig() {
      string filePath = GetPath( InternalPath, Path.GetFileName( CONFIG_FILENAME ) );

      string data = string.Empty;
      // Data is used right after Invoke returns, so that call must complete the Resources load
      // before returning.
      DoOnMainThread.Instance.Invoke( () => {
        data = Utils.LoadTextFromResources( filePath );
      } );
      ConfigFile internalConfig = new ConfigFile( data );

      filePath = GetPath( ExternalPath, CONFIG_FILENAME );
      if ( File.Exists( filePath ) ) {
        ConfigFile externalConfig = new ConfigFile( DownloadFiles.LoadText( filePath ) );
        // A saved manifest with no entries is ignored in favour of the bundled one; otherwise its
        // entries are marked internal only where the bundled copy has the same name and hash.
        if ( externalConfig.Files.Count > 0 ) {
          externalConfig.Mark( internalConfig );
          return externalConfig;
        }
      }

      return internalConfig;
    }

    ConfigFile GetResourceConfig()
    {
      var filePath = GetPath(InternalPath, Path.GetFileName(CONFIG_FILENAME));
      var data = Utils.LoadTextFromResources(filePath);
      var config = new ConfigFile(data);
    
      return config;
    }

    ConfigFile GetRemoteConfig()
    {
      var remoteConfig = new ConfigFile(DownloadFiles.LoadText(RemoteConfigUri.AbsoluteUri));
      
      // A config text with no template entries yields null; download errors still throw from
      // LoadText.
      return remoteConfig.Files.Count > 0 ? remoteConfig : null;
    }

    public static string GetRemoteConfigUrl(string domainUrl, string language, string format = "je")
    {
      // Example: domainUrl "D" and language "ru" give "D/shr/je/config_ru.json".
      return string.Format("{0}/shr/{1}/config_{2}.json", domainUrl, format, language);
    }

    string GetTemplatePath( string filePath ) {
      return GetTemplatePath( ExternalPath, filePath );
    }

    string GetTemplateResourcePath(string filePath)
    {
      return GetTemplatePath(InternalPath, filePath);
    }

    string GetTemplatePath(string rootPath, string filePath)
    {
      // Example: root "Storage", Language "ru" and filePath "a/x.bytes" give
      // Storage/ru/Templates/x.bytes; only the file name of filePath survives.
      return Path.Combine( GetPath(rootPath, TEMPLATES_FOLDER), Path.GetFileName(filePath) );
    }

    string GetPath(string path, string fileName)
    {
      return Path.Combine(Path.Combine(path, Language), fileName);
    }
  }
}
