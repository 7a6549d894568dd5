using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using System.IO;
using Shatter;
/// <summary>
/// This is a implemetation of weak references that is made to be explesure by the Unity Editor.
/// Referenced Data will not be deserialized untill this object is called to create the data for the object it represents
/// </summary>
[Serializable]
public class WeakReference
{
    /// <summary>
    /// This static dictionary looks up every edited asset. not much reason for editor errors like can't delete these...
    /// </summary>
    public static Dictionary<string, object> Lookup = new Dictionary<string, object>();
    /// <summary>
    /// The unique Editor ID. this is used for serialization. It finds and object by its ID
    /// </summary>
    [SerializeField] public string EditorID;

    /// <summary>
    /// Caches the loaded data block of the referenced resource.
    /// </summary>
    [NonSerialized] private byte[] _data;

    /// <summary>
    /// Emulates a Delecate with a return Type
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    public delegate T CreateObject<T>();

    /// <summary>
    /// What a reference points at, which picks the object that getObject builds for it.
    /// </summary>
    public enum Type
    {
        Definition,
        Collection,
        Coin,
        AbilityBox,
    }
    [SerializeField] public Type type;

    /// <summary>
    /// Builds the object for the reference's type and loads it. References read from a stream
    /// carry no type; theirs comes from the file name: "Coin" and "AbilityBox" are placeholders.
    /// </summary>
    public static T getObject<T>(WeakReference reference) where T : class, IDeserialize
    {
        return getObject<T>(reference, () => (T)Create(reference));
    }
    static IDeserialize Create(WeakReference reference)
    {
        Type type = reference.type;
        if (type == Type.Definition)
        {
            string file = reference.ResourcesPath.Substring(reference.ResourcesPath.LastIndexOf('/') + 1);
            if (file == "Coin")
                type = Type.Coin;
            else if (file == "AbilityBox")
                type = Type.AbilityBox;
        }
        switch (type)
        {
            case Type.Collection:
                return DefinitionCollection.Create();
            case Type.Coin:
                return new CoinPlaceholder();
            case Type.AbilityBox:
                return new AbilityBoxPlaceholder();
            default:
                return Definition.Create();
        }
    }
    /// <summary>
    /// Caches a data block to be used for one object. Searches for devlecated object by its ID
    /// </summary>
    /// <param name="reference"></param>
    /// <returns></returns>
    public static T getObject<T>(WeakReference reference, CreateObject<T> createObject)
        where T : class,IDeserialize
    {
        //null reference handle the case where no object is linked to a face, or an object is null
        if (string.IsNullOrEmpty(reference.EditorID))
            //This versuion of the program does not use the optional extern data so just return null
            return null;
        //If This Editor ID cannot be found in the Lookup Dictonary add it too it.
        //OR this certenly isn't running in play mode, cuainse we want to cache our editor
        //most likely because we deserialized a new set of data (pressing a reload button/ unity auto reload) 
        //in this case Objects will redeserialize to keep up to date.
        if (!Lookup.ContainsKey(reference.EditorID) || !Application.isPlaying)
        {
            //Create the object. Using this anonymous function was the best way 
            //to create an object, since it was inconsistently available before all objects used it..
            T output = createObject();
            //Create a buffer to dump data to the object with (We use string Converter & etc inside for efficent seralization)
            using (MemoryStream ms = new MemoryStream(reference.data))
            {
                //use a super simple Memory stream to load from
                output.Deserialize(ms);
            }
            output.name = reference.ResourcesPath;

            //add if null, seems redundent, but this should work ok.
            //There aren't any threads, and if there were Lock(Lookup){}
            if (!Lookup.ContainsKey(reference.EditorID))
                Lookup.Add(reference.EditorID, output);
            // Outside play mode a new object is built and deserialized on every call, while Lookup
            // keeps only the first one added for this ID.
            return output;
        }
        //When playing, The lookup table will work becaus you need to reload if you change the data
        else if (Lookup[reference.EditorID] is T)
        {
            //Confermed to be an object of type To cast
            return (T)Lookup[reference.EditorID];
        }
        // This is reached only in play mode, when the object cached under this ID is not a T.
        throw new Exception("Bas WeakReference Cast!");
    }
    //path to look up in reasorces
    [UnityEngine.SerializeField]
    private string _ResourcesPath = string.Empty;
    public WeakReference()
    {

    }
    public WeakReference(Type type)
    {
        this.type = type;
    }
    /// <summary>
    /// Fields are read as ResourcesPath then EditorID, the same order Serialize writes and FileSize
    /// counts, so all three must change together.
    /// </summary>
    public WeakReference(byte[] stream, ref int index)
    {
        ResourcesPath = Converter.GetString(stream, ref index);
        EditorID = Converter.GetString(stream, ref index);
    }
    public string ResourcesPath
    {
        //it's just the file path in the resources folder!
        private set { _ResourcesPath = value; }
        get { return _ResourcesPath; }

    }
    /// <summary>
    /// Finds the amount of bytes required to serialize this object.
    /// </summary>
    /// <returns></returns>
    public int FileSize
    {

        // This must sum the same strings, in the same way, that Serialize writes, or callers
        // sizing a buffer from it will get it wrong.
        get
        {
            int index = 0;
            index += Converter.SizeOf_string(ResourcesPath);
            index += Converter.SizeOf_string(EditorID);
            return index;
        }
    }
    /// <summary>
    /// Finds and Caches the data of the referenced text asset in the resources folder.
    /// </summary>
    public byte[] data
    {
        // The bytes are loaded once and kept, and _data is not serialized, so a Unity reload loads
        // them again.
        get
        {
            if (_data == null)
            {
                TextAsset k = null;


                //it simpley loads a text asset
                k = Resources.Load<TextAsset>(ResourcesPath);

                if (k == null)
                {
                    // A ResourcesPath with no matching TextAsset throws instead of returning null.
                    throw new Exception("Bad Weak Reference!");
                }
                else
                {
                    _data = k.bytes;
                }

            }
            return _data;
        }

    }
    /// <summary>
    /// This thing more or less takes a normal Asset path and tunrs it into a Resource Path
    /// Ss so :: "Assets/Shatter/Assets/Resources/Shared/Material.asset" 
    /// Becomes :: "Shared/Material"
    /// Key point is that it cuts out file types without compromisifing between asset types.
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
    public static string ResourcePath(string path)
    {
        if (path.Contains("Resources"))
        {
            // The first "Resources" in the path is used, and the +1 skips the separator after it.
            path = path.Substring(path.IndexOf("Resources") + "Resources".Length + 1);
            // The path is cut at the first '.', so a folder name with a dot shortens the result,
            // and a path with no '.' makes Substring throw.
            return path.Substring(0, path.IndexOf('.'));
        }
        else
            return string.Empty;
    }
    public bool SetReference(UnityEngine.Object o)
    {
        return false;
    }
    public void Serialize(byte[] stream, ref int index)
    {
        Converter.Include(stream, ResourcesPath, ref index);
        Converter.Include(stream, EditorID, ref index);
    }
}
