using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Handelabra.SpiritIsland.Engine.Model;
using UnityEngine;

namespace Handelabra.SpiritIsland.View
{
    /// <summary>
    /// Save, continue and undo files of the engine's Game, kept as bytes under
    /// Application.persistentDataPath. Filenames are names inside that folder. The continue file
    /// holds the game to resume; each undo file is a copy of an earlier continue file, numbered
    /// from 1 upwards, and the highest number is the most recent. The files are local only, so
    /// the allowCloudSave arguments change nothing here.
    /// </summary>
    public static class GameSerializer
    {
        /// <summary>
        /// What a save file holds: the game and whether it is being played as the tutorial.
        /// </summary>
        [Serializable]
        private class SavedGame
        {
            public Game Game;
            public bool IsTutorialEnabled;
        }

        static GameSerializer()
        {
            // The engine's models are [Serializable] and are stored with BinaryFormatter, which
            // .NET only runs with this switch on.
            AppContext.SetSwitch("System.Runtime.Serialization.EnableUnsafeBinaryFormatterSerialization", true);
        }

        public static string GetContinueGameFileName()
        {
            return GameConstants.ContinueFilename;
        }

        public static string GetLogFilePath()
        {
            return Path.Combine(Application.persistentDataPath, GameConstants.LogFilename);
        }

        public static bool HasContinue()
        {
            return DoesSaveFilenameExist(GameConstants.ContinueFilename);
        }

        public static bool DoesSaveFilenameExist(string filename)
        {
            return !string.IsNullOrEmpty(filename) && File.Exists(GetSavePath(filename));
        }

        public static Game LoadContinueGame(TutorialManager tutorialManager = null)
        {
            return LoadGame(GameConstants.ContinueFilename, tutorialManager);
        }

        /// <summary>
        /// Returns null when the file is missing or cannot be read. The tutorial manager, when
        /// given, is switched to the tutorial state saved with the game.
        /// </summary>
        public static Game LoadGame(string filename, TutorialManager tutorialManager, bool allowCloudSave = true)
        {
            byte[] bytes = ReadBytes(filename, allowCloudSave);
            if (bytes == null)
            {
                return null;
            }

            SavedGame saved;
            try
            {
                using (MemoryStream stream = new MemoryStream(bytes))
                {
                    saved = (SavedGame)CreateFormatter().Deserialize(stream);
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Could not load game from " + filename + ": " + e.Message);
                return null;
            }

            if (tutorialManager != null)
            {
                tutorialManager.EnableTutorial(saved.IsTutorialEnabled);
            }

            return saved.Game;
        }

        public static void SaveForContinue(Game game, TutorialManager tutorialManager)
        {
            WriteBytes(GameConstants.ContinueFilename, Serialize(game, tutorialManager), true, true);
        }

        /// <summary>
        /// Keeps a finished game in its own file, so statistics can be worked out from it later.
        /// </summary>
        public static void SaveForFutureStatistics(Game game, TutorialManager tutorialManager)
        {
            string filename = GameConstants.EndGameFilenamePrefix + DateTime.UtcNow.ToString("yyyyMMddHHmmssfff") + GameConstants.SaveGameSuffix;
            WriteBytes(filename, Serialize(game, tutorialManager), false, false);
        }

        /// <summary>
        /// Deletes the continue file and, unless told not to, every undo file, since undo files
        /// belong to the game being continued.
        /// </summary>
        public static void RemoveContinue(bool allowCloudSave = true, bool removeUndoFiles = true)
        {
            DeleteSaveFilename(GameConstants.ContinueFilename, allowCloudSave);
            if (removeUndoFiles)
            {
                RemoveUndoFiles();
            }
        }

        public static void RemoveUndoFiles()
        {
            foreach (int index in GetUndoFileIndexes())
            {
                DeleteSaveFilename(GetUndoFileName(index), false);
            }
        }

        /// <summary>
        /// Copies the continue file to a new undo file numbered one above the highest so far.
        /// </summary>
        public static void CopyNextUndoFile()
        {
            byte[] bytes = ReadBytes(GameConstants.ContinueFilename, false);
            if (bytes != null)
            {
                int next = GetUndoFileIndexes().DefaultIfEmpty(0).Max() + 1;
                WriteBytes(GetUndoFileName(next), bytes, false, true);
            }
        }

        /// <summary>
        /// The most recent undo file, or null when there is none.
        /// </summary>
        public static string GetLastUndoFileName()
        {
            List<int> indexes = GetUndoFileIndexes();
            if (indexes.Count == 0)
            {
                return null;
            }
            return GetUndoFileName(indexes.Max());
        }

        public static void DeleteSaveFilename(string filename, bool allowCloudSave)
        {
            string path = GetSavePath(filename);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// The file's bytes, or null when it does not exist.
        /// </summary>
        public static byte[] ReadBytes(string filename, bool allowCloudSave)
        {
            if (!DoesSaveFilenameExist(filename))
            {
                return null;
            }
            return File.ReadAllBytes(GetSavePath(filename));
        }

        /// <summary>
        /// Writes the bytes to the file; an existing file is only replaced when overwrite is set.
        /// </summary>
        public static void WriteBytes(string filename, byte[] bytes, bool allowCloudSave, bool overwrite)
        {
            string path = GetSavePath(filename);
            if (!overwrite && File.Exists(path))
            {
                return;
            }

            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, bytes);
        }

        private static byte[] Serialize(Game game, TutorialManager tutorialManager)
        {
            SavedGame saved = new SavedGame();
            saved.Game = game;
            saved.IsTutorialEnabled = tutorialManager != null && tutorialManager.IsTutorialEnabled;

            using (MemoryStream stream = new MemoryStream())
            {
                CreateFormatter().Serialize(stream, saved);
                return stream.ToArray();
            }
        }

        private static string GetSavePath(string filename)
        {
            return Path.Combine(Application.persistentDataPath, filename);
        }

        private static string GetUndoFileName(int index)
        {
            return GameConstants.UndoFilenamePrefix + index;
        }

        private static List<int> GetUndoFileIndexes()
        {
            List<int> indexes = new List<int>();
            string folder = Application.persistentDataPath;
            if (Directory.Exists(folder))
            {
                foreach (string path in Directory.GetFiles(folder, GameConstants.UndoFilenamePrefix + "*"))
                {
                    int index;
                    if (int.TryParse(Path.GetFileName(path).Substring(GameConstants.UndoFilenamePrefix.Length), out index))
                    {
                        indexes.Add(index);
                    }
                }
            }
            return indexes;
        }

        private static BinaryFormatter CreateFormatter()
        {
            BinaryFormatter formatter = new BinaryFormatter();
            formatter.SurrogateSelector = new RandomSurrogateSelector();
            return formatter;
        }

        /// <summary>
        /// The game keeps System.Random generators, which this .NET does not mark serializable;
        /// they and their inner state objects are stored field by field so a loaded game goes on
        /// with the same random sequence.
        /// </summary>
        private class RandomSurrogateSelector : ISurrogateSelector, ISerializationSurrogate
        {
            private ISurrogateSelector _next;

            public void ChainSelector(ISurrogateSelector selector)
            {
                _next = selector;
            }

            public ISurrogateSelector GetNextSelector()
            {
                return _next;
            }

            public ISerializationSurrogate GetSurrogate(Type type, StreamingContext context, out ISurrogateSelector selector)
            {
                if (typeof(System.Random).IsAssignableFrom(type) || type.DeclaringType == typeof(System.Random))
                {
                    selector = this;
                    return this;
                }

                selector = null;
                return null;
            }

            public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
            {
                foreach (System.Reflection.FieldInfo field in GetFields(obj.GetType()))
                {
                    info.AddValue(field.DeclaringType.Name + "." + field.Name, field.GetValue(obj), field.FieldType);
                }
            }

            public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
            {
                foreach (System.Reflection.FieldInfo field in GetFields(obj.GetType()))
                {
                    field.SetValue(obj, info.GetValue(field.DeclaringType.Name + "." + field.Name, field.FieldType));
                }
                return obj;
            }

            private static IEnumerable<System.Reflection.FieldInfo> GetFields(Type type)
            {
                System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly;
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (System.Reflection.FieldInfo field in t.GetFields(flags))
                    {
                        yield return field;
                    }
                }
            }
        }
    }
}
