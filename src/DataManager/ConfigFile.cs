/*
 * Parses a template manifest from JSON text and compares manifests to decide which template files
 * must be fetched. The constructor reads settings.templates, whose keys are file locations and
 * whose values carry an md5 hash, and makes one FileInfo per key. Diff, Mark and Add match entries
 * by Name only, taking the first match when names repeat. A sync runs Diff against the remote
 * manifest, fills FileBinary on the returned entries and then Adds them back.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace DataManager
{
public class ConfigFile
{
    public const string SETTINGS_KEY = "settings";
    public const string TEMPLATES_KEY = "templates";
    public const string MD5_KEY = "md5";

    string _data;
    List<FileInfo> _files = new List<FileInfo>();

    /// <summary>
    /// Null or empty text gives a config with no files and no stored text; any template value that
    /// is not a JSON object makes the cast throw.
    /// </summary>
    public ConfigFile( string data )
    {
        if ( false == string.IsNullOrEmpty( data ) )
        {
            _data = data;
            Dictionary<string, object> rootDict = MiniJSON.Json.Deserialize( data ) as Dictionary<string, object>;
            Dictionary<string, object> settingsDict = Assets.Scripts.Common.JsonUtils.JsonGetDict( SETTINGS_KEY, rootDict );
            Dictionary<string, object> templatesDict = Assets.Scripts.Common.JsonUtils.JsonGetDict( TEMPLATES_KEY, settingsDict );
            foreach ( var item in templatesDict.Keys )
            {
                Dictionary<string, object> val = ( Dictionary<string, object> )( templatesDict[item] );
                string path = Assets.Scripts.Common.Utils.RemoveAfter( item, '?' );
                string name = System.IO.Path.GetFileNameWithoutExtension( path );
                string md5 = Assets.Scripts.Common.JsonUtils.JsonGet<string>( MD5_KEY, val );
                Files.Add( new FileInfo( name, path, item, md5 ) );
            }
        }
    }

    public List<FileInfo> Files
    {
        get { return _files; }
    }

    public void Save( string path )
    {
        System.IO.File.WriteAllText( path, _data );
    }

    public ConfigFile Diff( ConfigFile remoteConfig )
    {
        ConfigFile result = new ConfigFile( string.Empty );
        foreach ( var remoteFile in remoteConfig.Files )
        {
            var file = Files.Find( item => item.Name == remoteFile.Name );
            // Example: local {a:1, b:2} against remote {a:1, b:3, c:4} returns the remote entries
            // b and c; the same FileInfo objects are added, not copies.
            if ( file == null || file.Hash != remoteFile.Hash )
            {
                result.Files.Add( remoteFile );                
            }
        }
        return result;
    }

    public void Mark( ConfigFile internalConfig )
    {
        foreach ( var file in Files )
        {
            var internalFile = internalConfig.Files.Find( item => item.Name == file.Name );
            file.IsInternal = internalFile != null && internalFile.Hash == file.Hash;
        }
    }

    public void Add( ConfigFile diff )
    {
        foreach ( var fileInfo in diff.Files )
        {
            var file = Files.Find( item => item.Name == fileInfo.Name );
            if ( file == null )
            {
                Files.Add( fileInfo );
            }
            else
            {
                // An existing entry keeps its own Hash and IsInternal; only the downloaded bytes
                // move over.
                file.FileBinary = fileInfo.FileBinary;
            }
        }
    }
}
}
