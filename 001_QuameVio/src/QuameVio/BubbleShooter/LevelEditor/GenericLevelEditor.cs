/// <summary>
/// Generic Level Editor to be used when the level data has nothing special to be configured (no inheritance)...
/// </summary>
namespace QuameVio.BubbleShooter.LevelEditor
{
    /// <summary>
    /// Binds the editor to one concrete level-data type, which needs a public parameterless
    /// constructor so InitializeLevelData can create it.
    /// </summary>
    public class GenericLevelEditor<T> : LevelEditor where T : class, ILevelData, new()
    {
        protected T levelData
        {
            get
            {
                return GetLevelData<T>();
            }
        }

        protected virtual bool TryLoad(T levelData)
        {
            return base.TryLoad(levelData);
        }

        protected sealed override ILevelData InitializeLevelData()
        {
            return new T();
        }

        protected sealed override void SaveLevelDataToFile(string fileName)
        {
            var levelData = GetLevelData<T>();

            LevelLoader.Instance.Save(fileName, levelData);
        }

        /// <summary>
        /// Returns whatever LevelLoader produced from Resources; TryLoad then narrows it to T.
        /// </summary>
        protected sealed override ILevelData LoadLevelDataFromFile(string filenameWithoutExtension)
        {
            return LevelLoader.Instance.LoadFromResources(filenameWithoutExtension);
        }

        /// <summary>
        /// The as cast means data of another type reaches the T overload as null, which subclasses
        /// can override to check before calling base.TryLoad.
        /// </summary>
        protected sealed override bool TryLoad(ILevelData levelData)
        {
            return TryLoad(levelData as T);
        }
    }
}
