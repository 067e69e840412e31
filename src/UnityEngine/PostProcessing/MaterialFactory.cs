/*
 * Caches one Material per shader name. Get creates the material on first request using Shader.Find
 * and throws ArgumentException if no shader has that name. Each material is named "PostFX - " plus
 * the last segment of the shader path, and it is marked DontSave so it is not written to the
 * scene. Dispose destroys every cached material and empties the cache, so a later Get creates new
 * ones.
 */
using System;
using System.Collections.Generic;

namespace UnityEngine.PostProcessing
{
    public sealed class MaterialFactory : IDisposable
    {
        Dictionary<string, Material> m_Materials;

        public MaterialFactory()
        {
            m_Materials = new Dictionary<string, Material>();
        }

        public Material Get(string shaderName)
        {
            Material material;

            if (!m_Materials.TryGetValue(shaderName, out material))
            {
                var shader = Shader.Find(shaderName);

                if (shader == null)
                    throw new ArgumentException(string.Format("Shader not found ({0})", shaderName));

                material = new Material(shader);
                // With no "/" in the name, LastIndexOf returns -1 and the whole name is used.
                material.name = string.Format("PostFX - {0}", shaderName.Substring(shaderName.LastIndexOf("/") + 1));
                material.hideFlags = HideFlags.DontSave;
                m_Materials.Add(shaderName, material);
            }

            return material;
        }

        public void Dispose()
        {
            var enumerator = m_Materials.GetEnumerator();

            while (enumerator.MoveNext())
            {
                var kvp = enumerator.Current;
                GraphicsUtils.Destroy(kvp.Value);
            }

            m_Materials.Clear();
        }
    }
}
