/*
 * Serves as the single shared level loader and asks a FlatBuffersLoader and then a
 * WheelLevelLoader, in that order. Each TryLoad variant and TryToBytes returns the result of the
 * first implementation that succeeds. When none succeeds, they return false with null output. Save
 * is passed to every implementation. DataPath, ResourcesPath and FileExtension come from the first
 * implementation only.
 */
using System.Collections.Generic;
using QuameVio;
using QuameVio.ZallaVan;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
    public class LevelLoader : BaseLevelLoader
    {
        /// <summary>
        /// Exposed as ILevelLoader and built once; the private constructor makes this the only
        /// instance.
        /// </summary>
        public static readonly ILevelLoader Instance = new LevelLoader();

        /// <summary>
        /// Order decides priority: FlatBuffers is asked first, so a level both loaders can read
        /// comes back in the FlatBuffers form.
        /// </summary>
        readonly List<ILevelLoader> m_implementations = new List<ILevelLoader>();

        private LevelLoader()
        {
            m_implementations.Add(new FlatBuffersLoader());
            m_implementations.Add(new WheelLevelLoader());
        }

        #region Overrides

        public override bool TryLoadFromDownloadManager(string filename, out ILevelData levelData)
        {
            // The first loader that reports true ends the search; later loaders are not asked.
            foreach(var loader in m_implementations)
            {
                if (loader.TryLoadFromDownloadManager(filename, out levelData))
                {
                    return true;
                }
            }

            levelData = null;
            return false;
        }

        public override void Save(string filenameWithoutExtension, ILevelData levelData)
        {
            if (m_implementations == null || m_implementations.Count <= 0)
            {
                LogIt.Error(this, "No Implementations.");
                return;
            }

            foreach(var loader in m_implementations)
            {
                // Each implementation is called in turn; WheelLevelLoader's Save only logs an
                // error, so every save made through here also logs that error.
                loader.Save(filenameWithoutExtension, levelData);
            }
        }

        public override bool TryToBytes(ILevelData level, out byte[] bytes)
        {
            for (int i = 0; i < m_implementations.Count; i++)
            {
                if (!m_implementations[i].TryToBytes(level, out bytes))
                    continue;

                // Success needs more than four bytes. For example, an implementation that reports
                // true with 3 bytes, or with null, is logged and the next one is tried.
                if (bytes != null && bytes.Length > 4)
                {
                    return true;
                }
                else
                {
                    LogIt.Error(this, "Received a null bytes from Implementations[" + i + "] " + m_implementations[i]);
                }
            }
            bytes = null;
            return false;
        }

        public override bool TryLoad(TextAsset levelTextAsset, out ILevelData wheelLevel)
        {
            foreach (var loader in m_implementations)
            {
                if (loader.TryLoad(levelTextAsset, out wheelLevel))
                {
                    return true;
                }
            }

            wheelLevel = null;
            return false;
        }

        public override bool TryLoad(byte[] bytes, out ILevelData wheelLevel)
        {
            foreach (var loader in m_implementations)
            {
                if (loader.TryLoad(bytes, out wheelLevel))
                {
                    return true;
                }
            }

            wheelLevel = null;
            return false;
        }

        #endregion

        public override string DataPath
        {
            get
            {
                // Each path property reads element 0, so callers such as LoadAllLevelsTest get the
                // FlatBuffers loader's folder and extension, not WheelLevelLoader's.
                if (m_implementations != null && m_implementations.Count > 0)
                    return m_implementations[0].DataPath;

                LogIt.Error(this, "Please RegisterImplementation your project specific implementation.");
                return null;
            }
        }

        public override string ResourcesPath
        {
            get
            {
                if (m_implementations != null && m_implementations.Count > 0)
                    return m_implementations[0].ResourcesPath;

                LogIt.Error(this, "Please RegisterImplementation your project specific implementation.");
                return null;
            }
        }

        public override string FileExtension
        {
            get
            {
                if (m_implementations != null && m_implementations.Count > 0)
                    return m_implementations[0].FileExtension;

                LogIt.Error(this, "Please RegisterImplementation your project specific implementation.");
                return null;
            }
        }
    }
}
