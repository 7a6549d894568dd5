/*
 * Holds bot navigation nodes and writes each one as a semicolon-separated text record, with a
 * helper that reads back the comma-separated path. The component also runs in edit mode, and
 * cachedNodeData starts as an empty array rather than null.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Globalization;

[ExecuteInEditMode]
public class BotNodeBuilder : MonoBehaviour
{
    public static BotNodeData[] cachedNodeData = new BotNodeData[0];
    


    [System.Serializable]
    public class BotNodeData
    {
        [HideInInspector]
        public int[] pathToObj;
        public ushort index;
        public int threatLevel = 0;
        public Bounds bounds;
        public Vector3 position;
        public float scoreVal;
        public float radius;
        public bool requiresBoom;

        /// <summary>
        /// Splits on commas, skips empty parts and logs any part that is not an integer. So
        /// "3,,7,x" gives [3, 7] and logs one error for "x".
        /// </summary>
        public static int[] DeserializePath(string path)
        {
            string[] parts = path.Split(new char[] { ',' });
            List<int> _path = new List<int>(parts.Length);
            for (int i = 0; i < parts.Length; i++)
            {
                if (parts[i].Length > 0)
                {
                    int num = 0;
                    if (int.TryParse(parts[i], out num))
                    {
                        _path.Add(num);
                    }
                    else
                    {
                        DC.Error("Unable to parse: " + parts[i]);
                    }
                }
            }
            return _path.ToArray();
        }

        /// <summary>
        /// Writes the fields in a fixed order, such as "path:1,2;ind:4;pos:(1.5,0,2);...;rB:t". The
        /// path field is left out when there is no path. Only the x and y extents of bounds are
        /// stored, and the last field has no trailing ';'.
        /// </summary>
        public string Serialize()
        {
            string save = "";
            if (pathToObj != null && pathToObj.Length > 0)
            {
                save += "path:";
                for (int i = 0; i < pathToObj.Length; i++)
                {
                    save += pathToObj[i] + ((i < pathToObj.Length - 1) ? "," : ";");
                }
            }
            save += "ind:" + index + ";";
            // Numbers are written with a '.' whatever the machine's culture, so the ',' between
            // fields stays unambiguous.
            var c = CultureInfo.InvariantCulture;
            save += "pos:(" + position.x.ToString(c) + "," + position.y.ToString(c) + "," + position.z.ToString(c) + ");";
            save += "sv:" + scoreVal.ToString(c) + ";";
            save += "rad:" + radius.ToString(c) + ";";
            save += "bX:" + bounds.extents.x.ToString(c) + ";";
            save += "bY:" + bounds.extents.y.ToString(c) + ";";
            save += "trt:" + threatLevel + ";";
            save += "rB:" + (requiresBoom?"t":"f");
            return save;
        }
    }
}
