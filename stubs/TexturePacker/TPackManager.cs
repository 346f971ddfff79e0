// Stand-in for TPackManager (TexturePacker runtime atlas loader): keeps each loaded atlas (texture and its frame data) by name.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class TPackManager
{
    private class Atlas
    {
        public Texture texture;
        public string data;
    }

    private static readonly Dictionary<string, Atlas> s_atlases = new Dictionary<string, Atlas>();

    public static void load(string data, Texture texture, string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            throw new ArgumentException("An atlas needs a name.", "name");
        }
        s_atlases[name] = new Atlas { texture = texture, data = data };
    }
}
