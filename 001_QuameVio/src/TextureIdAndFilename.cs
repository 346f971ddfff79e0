/*
 * Serializable pair of a texture ID and its file name.
 */
using System;

[Serializable]
public struct TextureIdAndFilename
{
    public string Id;
    public string Filename;

    public TextureIdAndFilename(string id, string filename)
    {
        Id = id;
        Filename = filename;
    }
}
