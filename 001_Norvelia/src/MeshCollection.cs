/*
 * Keeps a list of meshes in a compact binary form and rebuilds Unity meshes from a data file. Add
 * encodes a mesh under a fresh Guid. Write and Create(BinaryReader) define the record layout. Load
 * reads the file through DataFile, decodes its records one after another and passes each id and
 * mesh to the FracturedObject's MeshLoaded. In play mode decoding runs as a coroutine spread over
 * frames; in edit mode it runs to the end inside the callback.
 */
using UnityEngine;
using Tools_Shared;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System;

    [Serializable]
    public class MeshCollection {
        public class LoadArgs : GOER.Args<TextAsset> {
            public FracturedObject notify;
            public LoadArgs(GOER.OnLoadGOER<TextAsset> OnLoad, FracturedObject notify) : base(OnLoad) { this.notify=notify; }
        }
        public GOER DataFile;
        /// <summary>
        /// Replaced entirely on each load, because Load clears it before reading.
        /// </summary>
        List<EncodedMesh> Meshes = new List<EncodedMesh>();
        public class EncodedMesh {
            public Guid id;
            public Vector3[] pos;
            public Vector3[] normals;
            public int[] Tris;
            public Vector2[] Uv;
            public Vector2[] Uv2;
            public Color32[] Colors;
            public EncodedMesh() {
            }
            public Mesh created { get; private set; }
            
            /// <summary>
            /// Does nothing once a mesh exists. Vertices are set before triangles because Unity
            /// checks triangle indices against the current vertex count.
            /// </summary>
            void CreateMesh() {
				if(created) return;
                created = new Mesh();
                created.vertices = pos;
                created.normals = normals;
                created.uv = Uv;
                created.uv2 = Uv2;
                created.triangles = Tris;
                created.colors32 = Colors;
            }
            
            /// <summary>
            /// Record layout: a 16-byte Guid, the vertex count, the index count, then per vertex
            /// three floats of position, three of normal, four colour bytes and two floats each for
            /// uv and uv2 (44 bytes), then one Int32 per index. A quad with 4 vertices and 6
            /// indices takes 16+4+4+176+24 = 224 bytes. Create(BinaryReader) must read the fields
            /// in this exact order.
            /// </summary>
            public void Write(BinaryWriter write) {
                write.Write(id.ToByteArray());
                write.Write(pos.Length);
                write.Write(Tris.Length);
                for (int i = 0; i < pos.Length; i++) {
                    write.Write(pos[i][0]);
                    write.Write(pos[i][1]);
                    write.Write(pos[i][2]);
                    write.Write(normals[i][0]);
                    write.Write(normals[i][1]);
                    write.Write(normals[i][2]);
                    write.Write(Colors[i].r);
                    write.Write(Colors[i].g);
                    write.Write(Colors[i].b);
                    write.Write(Colors[i].a);
                    write.Write(Uv[i][0]);
                    write.Write(Uv[i][1]);
                    write.Write(Uv2[i][0]);
                    write.Write(Uv2[i][1]);
                }
                for (int i = 0; i < Tris.Length; i++) {
                    write.Write(Tris[i]);
                }
            }

            /// <summary>
            /// Keeps the source mesh as created, so meshes added this way are not rebuilt.
            /// </summary>
            public static EncodedMesh Create(Mesh m) {
                EncodedMesh em = new EncodedMesh();
                em.pos = m.vertices;
                em.Tris = m.triangles;
                em.Colors = m.colors32;
                // Missing colours, uvs and normals are filled with zeros so every per-vertex array
                // matches the vertex count Write loops over.
                if (em.Colors.Length == 0) em.Colors = new Color32[m.vertexCount];

                em.Uv = m.uv;
                if (em.Uv.Length == 0) em.Uv = new Vector2[m.vertexCount];

                em.Uv2 = m.uv2;
                if (em.Uv2.Length == 0) em.Uv2 = new Vector2[m.vertexCount];

                em.normals = m.normals;
                if (em.normals.Length == 0) em.normals = new Vector3[m.vertexCount];
                em.id = Guid.NewGuid();
                em.created = m;
                return em;
            }
            /// <summary>
            /// Reads one record written by Write and builds its Mesh at once, leaving the stream at
            /// the start of the next record.
            /// </summary>
            public static EncodedMesh Create(BinaryReader read) {
                EncodedMesh em = new EncodedMesh();
                em.id = new Guid(read.ReadBytes(16));
                int v = read.ReadInt32();
                int t = read.ReadInt32();
                em.pos = new Vector3[v];
                em.normals = new Vector3[v];
                em.Colors = new Color32[v];
                em.Uv = new Vector2[v];
                em.Uv2 = new Vector2[v];
                for (int i = 0; i < v; i++) {
                    em.pos[i] = new Vector3(read.ReadSingle(), read.ReadSingle(), read.ReadSingle());
                    em.normals[i] = new Vector3(read.ReadSingle(), read.ReadSingle(), read.ReadSingle());
                    em.Colors[i] = new Color32(read.ReadByte(), read.ReadByte(), read.ReadByte(), read.ReadByte());
                    em.Uv[i] = new Vector2(read.ReadSingle(), read.ReadSingle());
                    em.Uv2[i] = new Vector2(read.ReadSingle(), read.ReadSingle());
                }
                em.Tris = new int[t];
                for (int i = 0; i < t; i++) {
                    em.Tris[i] = read.ReadInt32();
                }
                em.CreateMesh();
                return em;
            }
        }
        /// <summary>
        /// A null mesh is logged and nothing is stored; the caller gets a new Guid() instead of an
        /// id from the list.
        /// </summary>
        public Guid Add(Mesh m) {
            if (!m) {
                Debug.LogError("null mesh");
                return new Guid();
            }
            EncodedMesh em = EncodedMesh.Create(m);
            Meshes.Add(em);
            return em.id;
        }
        public void Clear() { Meshes.Clear(); }
        public void Save() {
        }
        /// <summary>
        /// Asks DataFile for its TextAsset; decoding happens in OnLoad when the load callback runs.
        /// </summary>
        public void Load(FracturedObject notify) {
            DataFile.LoadObject<TextAsset>(new  LoadArgs(OnLoad, notify), !Application.isPlaying);
        }
        /// <summary>
        /// If no asset was loaded, nothing is decoded and the current list stays as it was.
        /// </summary>
        void OnLoad(GOER.Args<TextAsset> args) {
			LoadArgs a = (LoadArgs)args;
            if(a.LoadedObject) {
                if(Application.isPlaying)
                    CoroutinePump.StartCoroutine(Load(a.LoadedObject.bytes, a.notify));
                else {
                    IEnumerator loadr = Load(a.LoadedObject.bytes, a.notify);
                    while(loadr.MoveNext()) { }
                }
            }
        }
        /// <summary>
        /// The time check comes before each record, so at least one record is decoded between
        /// yields and a yield never splits a record.
        /// </summary>
        IEnumerator Load(byte[] Data, FracturedObject notify) {
            Meshes.Clear();
            using (MemoryStream fs = new MemoryStream(Data)) {
				using(BinaryReader read = new BinaryReader(fs)) {
					float CTime = Time.realtimeSinceStartup;
					float frameRate = 0.004166667f;
					while(read.BaseStream.Position != read.BaseStream.Length) {
						// Yields a frame once the time since the last yield is over about 4.2 ms
						// (1/240 s), then restarts the timer.
						if((Time.realtimeSinceStartup - CTime) > frameRate) {
							yield return 0;
							CTime = Time.realtimeSinceStartup;
						}
						EncodedMesh em = EncodedMesh.Create(read);
						// notify may be null; the mesh is kept in the list either way.
						if (notify) notify.MeshLoaded(em.id, em.created);
						Meshes.Add(em);
					}
				}
            }
        }
	}
