// Stand-in for UnityEngine.LayerMask (Unity engine): a layer bit mask over a fixed layer-name table (Unity's built-ins, others assigned from 8 on first use).
using System;

namespace UnityEngine
{
    [Serializable]
    [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptIn)]
    public struct LayerMask
    {
        [Newtonsoft.Json.JsonProperty("m_Bits")] int m_Mask;

        static readonly string[] s_Names = new string[32];
        static readonly object s_Lock = new object();

        static LayerMask()
        {
            s_Names[0] = "Default";
            s_Names[1] = "TransparentFX";
            s_Names[2] = "Ignore Raycast";
            s_Names[4] = "Water";
            s_Names[5] = "UI";
        }

        public int value { get { return m_Mask; } set { m_Mask = value; } }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask mask;
            mask.m_Mask = intVal;
            return mask;
        }

        public static string LayerToName(int layer)
        {
            if (layer < 0 || layer > 31) return "";
            lock (s_Lock) return s_Names[layer] ?? "";
        }

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            lock (s_Lock)
            {
                for (int i = 0; i < 32; i++) if (s_Names[i] == layerName) return i;
                // Unity's NameToLayer returns -1 for a name that is not a defined layer; this stub
                // instead gives an unknown name the first free slot from layer 8 upward and keeps
                // it for later lookups, so it only returns -1 once all 24 of those slots are
                // taken.
                for (int i = 8; i < 32; i++)
                {
                    if (s_Names[i] == null)
                    {
                        s_Names[i] = layerName;
                        return i;
                    }
                }
            }
            return -1;
        }

        public static int GetMask(params string[] layerNames)
        {
            if (layerNames == null) throw new ArgumentNullException("layerNames");
            int mask = 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer != -1) mask |= 1 << layer;
            }
            return mask;
        }
    }
}
