using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using Microsoft.Xna.Framework;
using Android.App;

namespace EMMA
{
    /// <summary>
    /// A simple in-game database
    /// </summary>
    class Database
    {
        /// <summary>
        /// The file names are the short names plus ".save" in the personal folder; the short names
        /// of the list-holding files are also the single root key inside them, so renaming one
        /// orphans existing data.
        /// </summary>
        private const string configurationDBName = "cn";
        private const string saveDBName = "sv";
        private const string messageDBName = "m";
        private const string choiceDBName = "c";
        private const string selfieDBName = "s";
        private const string pathDBName = "p";
        private string folderDBPath;
        private string configurationDBPath;
        private string messageDBPath;
        private string saveDBPath;
        private string choiceDBPath;
        private string selfieDBPath;
        private string pathDBPath;

        private JObject o;
        private static Database instance;
        private Tuple<string, JToken, string> messageCache;

        /// <summary>
        /// Database class constructor
        /// </summary>
        private Database()
        {
            o = new JObject();
            folderDBPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

            // create file(s) if necessary
            configurationDBPath = Path.Combine(folderDBPath, $"{configurationDBName}.save");
            // Every file is created with its expected shape before any property getter runs, since
            // the getters parse the file and index its root key without checking.
            if (!File.Exists(configurationDBPath))
            {
                write(configurationDBPath, new JObject());
            }

            saveDBPath = Path.Combine(folderDBPath, $"{saveDBName}.save");
            if (!File.Exists(saveDBPath))
            {
                write(saveDBPath, new JObject());
            }

            messageDBPath = Path.Combine(folderDBPath, $"{messageDBName}.save");
            if (!File.Exists(messageDBPath))
            {
                // The message index file holds only day keys as "MMdd" strings, in the order they
                // were added; the messages of each day live in a separate file named after that
                // day.
                write(messageDBPath, JObject.FromObject(new { m = new JArray() }));
            }

            choiceDBPath = Path.Combine(folderDBPath, $"{choiceDBName}.save");
            if (!File.Exists(choiceDBPath))
            {
                write(choiceDBPath, JObject.FromObject(new { c = new JArray() }));
            }

            selfieDBPath = Path.Combine(folderDBPath, $"{selfieDBName}.save");
            if (!File.Exists(selfieDBPath))
            {
                write(selfieDBPath, JObject.FromObject(new { s = new JArray() }));
            }

            pathDBPath = Path.Combine(folderDBPath, $"{pathDBName}.save");
            if (!File.Exists(pathDBPath))
            {
                write(pathDBPath, JObject.FromObject(new { p = new JArray() }));
            }

            try
            { 
                // On a first run no language is stored and the lookup throws, leaving
                // Configuration.CurrentLanguage at whatever it already held.
                Configuration.CurrentLanguage = GetConfiguration("current-language");
            }
            catch (KeyNotFoundException) { }

            // Caching today's messages here runs GetCurrentDate before any message file exists; on
            // an empty date list the last day reads as null, and the fallback date of March 4th
            // yields "0304".
            cacheMessages(GetCurrentDate().ToString("MMdd"));
            // Reading the current save here only touches the save file for the chosen language;
            // the result is dropped.
            GetCurrentSave();
        }

        /// <summary>
        /// Gets the game's database
        /// </summary>
        /// <returns>An object of type Database</returns>
        public static Database GetDB()
        {
            // The instance is created lazily without locking, so the first call is expected on a
            // single thread.
            if (instance == null)
            {
                instance = new Database();
            }
            return instance;
        }

        /// <summary>
        /// Reads the given DB
        /// </summary>
        /// <param name="DBPath">The absolute path of the DB</param>
        /// <returns>The JObject database representation</returns>
        private JObject read(string DBPath)
        {
            return JObject.Parse(File.ReadAllText(DBPath));
        }

        /// <summary>
        /// Writes to the given DB
        /// </summary>
        /// <param name="DBPath">The DB's absolute path</param>
        /// <param name="json">The new object to write to the DB</param>
        private void write(string DBPath, JToken json)
        {
            // Every write replaces the whole file; a failure midway can leave a truncated file
            // that the next read cannot parse.
            File.WriteAllText(DBPath, json.ToString(Newtonsoft.Json.Formatting.None));
        }

        /// <summary>
        /// Gets the configuration DB as a JToken
        /// </summary>
        private JToken configurationDB
        {
            // Each get reads and parses the file again, so a change to a returned token is kept
            // only if it is assigned back through the setter.
            get { return read(configurationDBPath); }
            set { write(configurationDBPath, value); }
        }

        /// <summary>
        /// Gets the save DB as a JToken
        /// </summary>
        private JToken saveDB
        {
            get { return read(saveDBPath); }
            set { write(saveDBPath, value); }
        }

        /// <summary>
        /// Gets the choice DB as a JToken
        /// </summary>
        private JToken choiceDB
        {
            // The getter unwraps the root key and the setter wraps it again, so callers always see
            // the bare array.
            get { return read(choiceDBPath)[choiceDBName]; }
            set { write(choiceDBPath, JObject.FromObject(new { c = value })); }
        }

        /// <summary>
        /// Gets the selfie DB as a JToken
        /// </summary>
        private JToken selfieDB
        {
            get { return read(selfieDBPath)[selfieDBName]; }
            set { write(selfieDBPath, JObject.FromObject(new { s = value })); }
        }

        /// <summary>
        /// Gets the path DB as a JToken
        /// </summary>
        private JToken pathDB
        {
            get { return read(pathDBPath)[pathDBName]; }
            set { write(pathDBPath, JObject.FromObject(new { p = value })); }
        }

        /// <summary>
        /// Gets the message DB as a JToken
        /// </summary>
        private JToken messageDB
        {
            get { return read(messageDBPath)[messageDBName]; }
            set { write(messageDBPath, JObject.FromObject(new { m = value })); }
        }

        /// <summary>
        /// Resets the database, removing all saves, choices, conversations and selfies
        /// </summary>
        public void Reset()
        {
            // Messages are cleaned through CleanMessages rather than by resetting the index, so
            // the per-day files are also deleted and the cache is rebuilt.
            saveDB = new JObject();

            CleanMessages();

            choiceDB = new JArray();
            CleanSelfies();
            pathDB = new JArray();
        }

        /// <summary>
        /// Caches messages of the given day
        /// </summary>
        /// <param name="day">The day for which to cache messages</param>
        private void cacheMessages(string day)
        {
            // A day "0304" maps "m.save" to "m0304.save"; the replace relies on ".save" appearing
            // only at the end of the path.
            string path = messageDBPath.Replace(".save", day + ".save");
            // if the file already exists, cache it
            if (File.Exists(path))
            {
                messageCache = new Tuple<string, JToken, string>(day, read(path), path);
            }
            // if message file does not exist continue normally, but create file
            else
            {
                // A new day is appended to the index before its file is written, so the index
                // order is the order in which days were first cached.
                var days = messageDB;
                ((JArray)days).Add(new JValue(day));
                messageDB = days;
                // create message cache
                messageCache = new Tuple<string, JToken, string>(day, JObject.FromObject(new { m = new JArray() }), path);
                writeCache();
            }
        }

        /// <summary>
        /// Writes the message cache to its DB file
        /// </summary>
        private void writeCache()
        {
            write(messageCache.Item3, messageCache.Item2);
        }

        /// <summary>
        /// Gets the specified configuration from the DB
        /// </summary>
        /// <param name="key">The configuration key</param>
        /// <returns>The specified configuration</returns>
        public string GetConfiguration(string key)
        {
            // A stored JSON null and a missing key both come out as null and both throw
            // KeyNotFoundException.
            string value = (string)configurationDB[key];

            if (value == null)
            {
                throw new KeyNotFoundException();
            }

            return value;
        }

        /// <summary>
        /// Sets the specified configuration to the given value
        /// </summary>
        /// <param name="key">The configuration key</param>
        /// <param name="value">The value to which the configuration is to be set</param>
        public void SetConfiguration(string key, string value)
        {
            JToken json = configurationDB;
            json[key] = value;
            configurationDB = json;
        }

        /// <summary>
        /// Gets the last saved save for the current language
        /// </summary>
        /// <param name="language">The optional language in which to get a save</param>
        /// <returns>The last save for the current or specified language, or null if no save was found in the given body of saves</returns>
        public Save? GetCurrentSave(string language = null)
        {
            // The first entry of the language's list is the one returned, since non-new saves
            // replace the first element in place.
            var save = saveDB[language ?? Configuration.CurrentLanguage]?.FirstOrDefault();

            if (save != null)
            {
                return new Save(save);
            }
            return null;
        }

        /// <summary>
        /// Gets the first save at the given location
        /// </summary>
        /// <param name="locationID">The location to probe in the save file for</param>
        /// <returns>The first save found at the given location, or null if no such save exists</returns>
        public Save? GetFirstSaveAtLocation(int locationID)
        {
            var saves = saveDB[Configuration.CurrentLanguage];

            if (saves != null)
            {
                // Entries with id 0 are skipped, and the last match is taken; the location is the
                // ink variable "location" read from the saved story state.
                var save = saves.LastOrDefault(_sv => (int)_sv["id"] != 0 && (int?)JObject.Parse((string)_sv["ctnt"])["variablesState"]?["location"] == locationID);

                if (save != null)
                {
                    return new Save(save);
                }
            }

            return null;
        }

        /// <summary>
        /// Saves the game
        /// </summary>
        /// <param name="save">The save to store</param>
        /// <param name="isNew">Indicates whether or not to create a new save file, or simply override the current one</param>
        public void Save(Save save, bool isNew = false)
        {
            var saveDB = this.saveDB;
            var newSave = JObject.FromObject(new { id = 0, ctnt = save.InkSave, nstt = save.NourState, d = save.Time.Ticks, pa = save.PausedAt, te = save.TimeElapsed, lstc = save.LastChoicePath, nm = save.PostChoiceMessageNumber, lmid = save.LastMessageID });

            // Unlike the other branch, a language with no list yet gets its first save with id 0.
            if (saveDB[Configuration.CurrentLanguage] == null)
            {
                saveDB[Configuration.CurrentLanguage] = new JArray(newSave);
            }
            else
            {
                var saves = (JArray)saveDB[Configuration.CurrentLanguage];
                
                if (isNew || saves.Count == 0)
                {
                    // A new save takes the list length as its id, so ids stay unique only while
                    // entries are never removed from the middle.
                    newSave["id"] = saves.Count;
                    saves.Add(newSave);
                }
                else
                {
                    // Overwriting always targets the first entry, which GetCurrentSave reads back.
                    saves.First.Replace(newSave);
                }
            }

            this.saveDB = saveDB;
        }

        /// <summary>
        /// Gets the conversation for the given day
        /// </summary>
        /// <param name="day">The day</param>
        /// <returns>The conversation of that day</returns>
        public IList<IDictionary<string, string>> GetMessagesForDay(string day)
        {
            // A day not in the index returns an empty list without creating a file for it, unlike
            // cacheMessages.
            if (day != messageCache.Item1) // messages for day have already been cached
            {
                if (messageDB.Select(_m => (string)_m).Contains(day))
                {
                    cacheMessages(day);
                }
                else
                {
                    return new List<IDictionary<string, string>>();
                }
            }

            // Each stored message is the array [ID, content, day, time]; index 2, the day, is not
            // returned.
            return messageCache.Item2[messageDBName].Select(_m => new Dictionary<string, string>()
            {
                { "ID", (string)_m[0] },
                { "Content", (string)_m[1] },
                { "Time", (string)_m[3] }
            }).ToList<IDictionary<string, string>>();
        }

        /// <summary>
        /// Gets the message neighbouring that of the given ID in the given day
        /// </summary>
        /// <param name="id">The ID of the reference message</param>
        /// <param name="day">The day</param>
        /// <param name="isBefore">Whether to get the message before (true) or after (false) the reference message</param>
        /// <returns>The neighbouring message, or null if the message was not found</returns>
        private IDictionary<string, string> getMessageBeforeOrAfter(int id, string day, bool isBefore)
        {
            if (messageDB.Select(_m => (string)_m).Contains(day))
            {
                if (messageCache.Item1 != day)
                {
                    cacheMessages(day);
                }

                // The id is matched against index 0 of each message; Previous and Next walk the
                // day's JSON array, so neighbours never cross into another day.
                var message = messageCache.Item2[messageDBName].FirstOrDefault(_m => (int)_m[0] == id);
                if (message != null)
                {
                    message = isBefore ? message.Previous : message.Next;
                    if (message != null)
                    {
                        return new Dictionary<string, string>()
                        {
                            { "ID", (string)message[0] },
                            { "Content", (string)message[1] },
                            { "Time", (string)message[3] }
                        };
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the message before that of the given ID in the given day
        /// </summary>
        /// <param name="day">The day</param>
        /// <returns>The message in that day that arrived before that of the given ID, or null if the message was not found</returns>
        public IDictionary<string, string> GetMessageBefore(int id, string day)
        {
            return getMessageBeforeOrAfter(id, day, true);
        }

        /// <summary>
        /// Gets the message after that of the given ID in the given day
        /// </summary>
        /// <param name="day">The day</param>
        /// <returns>The message in that day that arrived after that of the given ID, or null if the message was not found</returns>
        public IDictionary<string, string> GetMessageAfter(int id, string day)
        {
            return getMessageBeforeOrAfter(id, day, false);
        }

        /// <summary>
        /// Gets the epilogue of the conversation
        /// </summary>
        /// <returns>The last message of the conversation if it is a vocal, meaning it is the epilogue, or an empty list otherwise</returns>
        public IList<IDictionary<string, string>> GetEpilogues()
        {
            // The last indexed day is the most recent conversation, and only its last message is
            // checked for "VOCAL".
            string lastDay = (string)messageDB.Last;
            if (messageCache.Item1 != lastDay)
            {
                cacheMessages(lastDay);
            }

            if (messageCache.Item2[messageDBName].Last != null && ((string)messageCache.Item2[messageDBName].Last[1]).Contains("VOCAL"))
            {
                var epilogues = new List<IDictionary<string, string>>();
                epilogues.Add(new Dictionary<string, string>()
                {
                    { "ID", (string)messageCache.Item2[messageDBName].Last[0] },
                    { "Content", (string)messageCache.Item2[messageDBName].Last[1] },
                    { "Time", (string)messageCache.Item2[messageDBName].Last[3] }
                });
                return epilogues;
            }

            return new List<IDictionary<string, string>>();
        }

        /// <summary>
        /// Adds a message to the conversation
        /// </summary>
        /// <param name="content">The message content</param>
        /// <param name="day">The day at which the message has been read</param>
        /// <param name="time">The time at which the message has been read</param>
        /// <returns>The message ID</returns>
        public int AddMessage(string content, string day, string time)
        {
            // The next ID continues from the last message of the most recent day; if that day is
            // empty it restarts at 0, e.g. a last ID of 41 gives 42.
            string lastDay = (string)messageDB.Last;
            if (messageCache.Item1 != lastDay)
            {
                cacheMessages(lastDay);
            }

            int ID = messageCache.Item2[messageDBName].Last != null ? (int)messageCache.Item2[messageDBName].Last[0] + 1 : 0;
            // The message is then stored under the given day, which may differ from the day the ID
            // was taken from.
            if (messageCache.Item1 != day)
            {
                cacheMessages(day);
            }
            ((JArray)messageCache.Item2[messageDBName]).Add(new JArray(ID, content, day, time));
            writeCache();

            return ID;
        }

        /// <summary>
        /// Gets all choices
        /// </summary>
        /// <returns>All choices made by the player until now</returns>
        public IDictionary<string, Tuple<int, int>> AllChoices()
        {
            // Keys are the choice paths, so a duplicate path in the file would make ToDictionary
            // throw.
            return choiceDB.ToDictionary(_c => (string)_c[2], _c => new Tuple<int, int>((int)_c[0], (int)_c[1]));
        }

        /// <summary>
        /// Adds a choice
        /// </summary>
        /// <param name="choice">The index of the chosen element in the choice menu</param>
        /// <param name="path">The full path to the choice. Used as primary key</param>
        public void AddChoice(int choice, string path)
        {
            var choices = (JArray)choiceDB;
            // A path already stored keeps its first choice; later choices for the same path are
            // ignored.
            if (choices.FirstOrDefault(_c => (string)_c[2] == path) == null)
            {
                // Each choice is [index, choice, path], where index is the list length at
                // insertion.
                choices.Add(new JArray(choices.Count, choice, path));
                choiceDB = choices;
            }
        }

        /// <summary>
        /// Gets the last added selfie
        /// </summary>
        /// <returns>The last added selfie, or null if the last selfie could not be found</returns>
        public Selfie? GetSelfie()
        {
            var lastSelfie = (JArray)selfieDB.LastOrDefault();
            if (lastSelfie != null)
            {
                return new Selfie(lastSelfie);
            }
            return null;
        }

        /// <summary>
        /// Gets the last downloaded selfie
        /// </summary>
        /// <returns>The last downloaded selfie, or null if the last downloaded selfie could not be found</returns>
        public Selfie? GetLastDownloadedSelfie()
        {
            // Index 7 holds the downloaded flag, written as 1 or 0.
            var lastDownloadedSelfie = (JArray)selfieDB.LastOrDefault(_s => (int)((JArray)_s)[7] == 1);
            if (lastDownloadedSelfie != null)
            {
                return new Selfie(lastDownloadedSelfie);
            }
            return null;
        }

        /// <summary>
        /// Gets the selfie with the given name
        /// </summary>
        /// <param name="name">The selfie's name</param>
        /// <returns>The selfie with that name, or null if no such selfie exists</returns>
        public Selfie? GetSelfie(string name)
        {
            var selfie = (JArray)selfieDB.FirstOrDefault(_s => (string)((JArray)_s)[1] == name);
            if (selfie != null)
            {
                return new Selfie(selfie);
            }
            return null;
        }

        /// <summary>
        /// Gets every selfies found at a specificed location
        /// </summary>
        /// <param name="locationID">The location ID of which to list selfies</param>
        /// <returns>A list of said selfies</returns>
        public IList<Selfie> GetSelfiesAtLocation(int locationID)
        {
            return selfieDB.Where(_s => (int)_s[2] == locationID).Select(_s => new Selfie((JArray)_s)).ToList();
        }

        /// <summary>
        /// Adds a selfie
        /// </summary>
        /// <param name="selfie">The selfie to add</param>
        public void AddSelfie(Selfie selfie)
        {
            // Names act as the key: a selfie whose name already exists is not added again.
            if (!GetSelfie(selfie.Name).HasValue)
            {
                var selfieHolder = (JArray)selfieDB;
                // The field order here, including blur Y before X, must match what the Selfie
                // constructor reads from the array.
                selfieHolder.Add(new JArray(selfieHolder.Count, selfie.Name, selfie.Location, selfie.Rotation, selfie.Translation, selfie.Blur.Y, selfie.Blur.X, selfie.Downloaded ? 1 : 0));
                selfieDB = selfieHolder;
            }
        }

        /// <summary>
        /// Adds a selfie
        /// </summary>
        /// <param name="name">The selfie's name</param>
        /// <param name="location">The location ID at which the selfie is made</param>
        /// <param name="rotation">The selfie's rotation</param>
        /// <param name="translation">The selfie's translation</param>
        /// <param name="blur">The selfie's blur intensity</param>
        /// <param name="downloaded">Indicates whether or not the player got a second selfie of this kind</param>
        public void AddSelfie(string name, int location, float rotation, float translation, Vector2 blur, bool downloaded)
        {
            AddSelfie(new Selfie(name, location, rotation, translation, blur, downloaded));
        }

        /// <summary>
        /// Download a selfie
        /// </summary>
        /// <param name="name">The name of the selfie to download</param>
        public void DownloadSelfie(string name)
        {
            var selfieHolder = (JArray)selfieDB;
            var selfie = (JArray)selfieHolder.FirstOrDefault(_s => (string)((JArray)_s)[1] == name);
            if (selfie != null)
            {
                // The stored index 0 is used as the position in the list, which holds only while
                // entries keep their insertion positions.
                selfieHolder[(int)selfie[0]][7] = 1;
                selfieDB = selfieHolder;
            }
        }

        /// <summary>
        /// Lists all previously encountered paths
        /// </summary>
        /// <returns>A list of tuples, each tuple containing an origin and destination as location IDs</returns>
        public IList<Tuple<int, int>> GetPaths()
        {
            return pathDB.Select(_p => new Tuple<int, int>((int)_p[1], (int)_p[2])).ToList();
        }

        /// <summary>
        /// Adds a path
        /// </summary>
        /// <param name="destination">The path's destination</param>
        /// <param name="origin">The path's origin</param>
        public void AddPath(int destination, int? origin = null)
        {
            var holder = (JArray)pathDB;

            // if origin is not specified, use the last value as it
            if (origin == null)
            {
                // Without an origin, the previous destination is used, or -1 when there are no
                // paths yet.
                origin = holder.HasValues ? (int)holder.Last()[2] : -1;
            }

            // if origin corresponds to destination, this is the first path and it is not useful
            if (destination == origin)
            {
                return;
            }

            // Each origin and destination pair is stored at most once, as [index, origin,
            // destination].
            if (holder.FirstOrDefault(_p => (int)_p[1] == origin && (int)_p[2] == destination) == null)
            {
                holder.Add(new JArray(holder.Count, origin, destination));
                pathDB = holder;
            }
        }

        /// <summary>
        /// Cleans all stored path after a given location ID
        /// </summary>
        /// <param name="locationID">The location ID after which all paths are removed</param>
        public void CleanPathsAfter(int locationID)
        {
            var pathDB = (JArray)this.pathDB;
            // Only the first path arriving at the location counts; paths with a higher index than
            // it are removed and the path itself is kept.
            int? idx = (int?)pathDB.FirstOrDefault(_p => (int)_p[2] == locationID)?[0];
            if (idx != null) // if null, nothing can be cleaned
            {
                // The matches are copied into a list first, since removing from the array while
                // enumerating it would fail.
                pathDB.Where(_p => (int)_p[0] > idx).ToList().ForEach(_p => pathDB.Remove(_p));
                this.pathDB = pathDB;
            }
        }

        /// <summary>
        /// Gets conversation dates
        /// </summary>
        /// <returns>A list of dates, arranged in the order they were received</returns>
        public IList<DateTime> GetDates()
        {
            // The year is fixed to 2016 so that "MMdd" parses as a full date; "0229" stays valid
            // because 2016 is a leap year.
            return messageDB.Select(_m => DateTime.ParseExact($"2016 {(string)_m}", "yyyy MMdd", CultureInfo.InvariantCulture)).ToList();
        }

        /// <summary>
        /// Gets current conversation date
        /// </summary>
        /// <returns>The date of the last conversation</returns>
        public DateTime GetCurrentDate(string lang = null)
        {
            string lastDay = (string)messageDB.Last;
            // The null check covers the first call from the constructor, before any cache exists.
            if (messageCache == null || messageCache.Item1 != lastDay)
            {
                cacheMessages(lastDay);
            }

            var lastMessage = messageCache.Item2[messageDBName].LastOrDefault();
            if (lastMessage != null)
            {
                // The time is parsed with the current language's time format, so a message stored
                // under another language's format can throw FormatException.
                return DateTime.ParseExact($"2016 {(string)lastMessage[2]} {(string)lastMessage[3]}", $"yyyy MMdd {Configuration.TimeFormatter[Configuration.CurrentLanguage]}", CultureInfo.InvariantCulture);
            }
            // With no messages yet, the conversation starts at this fixed date and time.
            return new DateTime(2016, 3, 4, 9, 25, 0);
        }

        /// <summary>
        /// Removes a given language's saved games, loosing progress. For debug only
        /// </summary>
        /// <param name="lang">The language to clean</param>
        public void CleanLang(string lang)
        {
            var saveDB = this.saveDB;
            saveDB[lang] = new JArray();
            this.saveDB = saveDB;
        }

        /// <summary>
        /// Removes all messages. For debug only
        /// </summary>
        public void CleanMessages()
        {
            foreach (var day in messageDB.Select(_m => (string)_m))
            {
                string path = messageDBPath.Replace(".save", day + ".save");
                if (File.Exists(path)) File.Delete(path);
            }

            // The index is emptied before re-caching, so a fresh file for the fallback start day
            // is created and indexed again.
            messageDB = new JArray();
            cacheMessages(GetCurrentDate().ToString("MMdd"));
        }

        /// <summary>
        /// Removes all selfies
        /// </summary>
        public void CleanSelfies()
        {
            selfieDB = new JArray();
        }

        public void CleanSavesAfter(DateTime Time, string lang)
        {
            var saveDB = this.saveDB;
            if (saveDB[lang] != null)
            {
                // The clock only moves forward, so the saves made later than Time are the last ones.
                saveDB[lang].Where(_sv => (long)_sv["d"] > Time.Ticks).ToList().ForEach(_sv => _sv.Remove());
                this.saveDB = saveDB;
            }
        }

        public void CleanMessagesAfter(int ID)
        {
            // IDs grow across days, so every day file is trimmed, and a day left empty is dropped.
            var days = (JArray)messageDB;
            foreach (var day in days.Select(_m => (string)_m).ToList())
            {
                string path = messageDBPath.Replace(".save", day + ".save");
                JToken dayDB = read(path);
                ((JArray)dayDB[messageDBName]).Where(_m => (int)_m[0] > ID).ToList().ForEach(_m => _m.Remove());
                write(path, dayDB);
                if (!dayDB[messageDBName].HasValues)
                {
                    File.Delete(path);
                    days.Where(_m => (string)_m == day).ToList().ForEach(_m => _m.Remove());
                }
            }
            messageDB = days;

            messageCache = null;
            cacheMessages(GetCurrentDate().ToString("MMdd"));
        }

        public void CleanChoicesAfter(string path)
        {
            var choiceDB = (JArray)this.choiceDB;
            // No path means no choice had been made yet: every choice goes.
            int? idx = path == null ? -1 : (int?)choiceDB.FirstOrDefault(_c => (string)_c[2] == path)?[0];
            if (idx != null)
            {
                choiceDB.Where(_c => (int)_c[0] > idx).ToList().ForEach(_c => choiceDB.Remove(_c));
                this.choiceDB = choiceDB;
            }
        }
    }
}
