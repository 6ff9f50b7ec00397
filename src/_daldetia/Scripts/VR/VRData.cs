/*
 * Holds the downloaded VR catalogue as one shared instance. Convert deserializes JSON into type
 * names, classes, their files and each file's panoramas. The VR screens use a file's type as an
 * index into typeNames.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Newtonsoft.Json;

public class VRData : MonoBehaviour
{
    public static VRData instance;

    public ClassData DLClasses = null;

    void Awake()
    {
        if ( instance == null )
        {
            instance = this;
        }
        else
        {
            // A second copy destroys its whole GameObject, so the first instance stays.
            Destroy( gameObject );
        }
    }

    public void Convert( string data )
    {
        DLClasses = JsonConvert.DeserializeObject<ClassData>( data );
    }

    public class ClassData
    {
        public string[] typeNames { get; set; }
        public Class1[] classes { get; set; }
    }

    public class Class1
    {
        public string classname { get; set; }
        public List<File> files { get; set; }
    }

    public class File
    {
        public string title { get; set; }
        public string thumb { get; set; }
        public int type { get; set; }
        public string path { get; set; }
        public string body { get; set; }
        public string execute_path { get; set; }
        public List<Panorama> panorama_list { get; set; }
    }

    public class Panorama
    {
        public string thumb { get; set; }
        public string path { get; set; }
        public int type { get; set; }
    }
}
