/*
 * Keeps typed settings in one string-keyed dictionary that is loaded from a binary file and
 * written back in the background. Init must run before any other member, since Get, Set, Delete
 * and Exist all read the dictionary it creates. Set and Delete change the dictionary under a
 * shared lock and re-arm a one-shot timer, so a burst of changes produces a single write two
 * minutes after the last one. Exiting writes any pending change at once.
 */
using System;
using System.Collections.Generic;

namespace BRALADEX {
    /// <summary>
    /// Pairs a dictionary key with the value Get returns when the key is missing or holds a value
    /// of another type.
    /// </summary>
    public class Setting<T> {
        public T DefaultValue;
        public string Key = "";

        public Setting(string key, T t) {
            this.Key = key;
            this.DefaultValue = t;
        }
    }

    public static class Settings {
        static Dictionary<string, Object> dic;
        /// <summary>
        /// Starts disarmed, since a due time of -1 means it never fires until TriggerSave arms it.
        /// </summary>
        static System.Threading.Timer Timer = new System.Threading.Timer(OnTimerExpire, null, -1, -1);

        sealed class SettingsBinder : System.Runtime.Serialization.SerializationBinder {
            /// <summary>
            /// Only these exact types may be rebuilt from the file. Any other type makes
            /// deserialization throw.
            /// </summary>
            static readonly HashSet<Type> Allowed = new HashSet<Type> {
                typeof(Dictionary<string, Object>), typeof(KeyValuePair<string, Object>), typeof(KeyValuePair<string, Object>[]),
                EqualityComparer<string>.Default.GetType(),
                typeof(string), typeof(int), typeof(long), typeof(bool), typeof(double), typeof(float), typeof(DateTime), typeof(byte[])
            };

            public override Type BindToType(string assemblyName, string typeName) {
                Type type = Type.GetType(typeName + ", " + assemblyName, false);
                if (type == null || !Allowed.Contains(type)) {
                    throw new System.Runtime.Serialization.SerializationException("Unexpected type in settings file: " + typeName);
                }
                return type;
            }
        }

        static string filename;
        public static void Init(string filename) {
            Settings.filename = filename;
            try {
                if (System.IO.File.Exists(filename)) {
                    System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                    formatter.AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
                    formatter.Binder = new SettingsBinder();
                    // A file that is missing, unreadable or holds a type the binder rejects leaves
                    // the dictionary unset, and the check below replaces it with an empty one.
                    using (var fileStream = new System.IO.FileStream(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.None)) {
                        dic = (Dictionary<string, Object>)formatter.Deserialize(fileStream);
                        fileStream.Close();
                    }
                }
            } catch {
                //ignore
            }
            if (dic == null) {
                dic = new Dictionary<string, Object>();
            }
        }

        /// <summary>
        /// Non-null only while a change waits to be written. InternalSaveFile writes only when it
        /// is set.
        /// </summary>
        static string LastCause = null;
        static string LockString = "---- SETTING LOCK ----";
        static void TriggerSave(string cause) {
            lock (LockString) {
                LastCause = cause;
                // Re-arming restarts the two-minute wait. For example, changes at 0 s and 90 s
                // lead to one save at 210 s.
                Timer.Change(2 * 60 * 1000, -1);
            }
        }

        static void OnTimerExpire(Object state) {
            lock (LockString) {
                // Disarms the timer so that a direct call from Exiting does not leave another save
                // scheduled.
                Timer.Change(-1, -1);
                InternalSaveFile();
            }
        }

        static void InternalSaveFile() {
            if (LastCause != null) {
                try {
                    System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter;
                    formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                    formatter.AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
                    // FileMode.Create truncates the file, so each save replaces the whole file
                    // with the current dictionary. Write errors are ignored and the change is
                    // marked as saved anyway.
                    using (var fileStream = new System.IO.FileStream(filename, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None)) {
                        formatter.Serialize(fileStream, dic);
                        fileStream.Close();
                    }
                } catch {
                    //ignore
                }
            }
            LastCause = null;
        }

        public static T Get<T>(Setting<T> setting) {
            try {
                if (Exist(setting)) {
                    object o = dic[setting.Key];
                    // Requires an exact runtime type match. For example, an int stored under a
                    // Setting<long> key returns the default instead. Exceptions, including a
                    // dictionary that Init never created, also fall back to the default.
                    if ((o != null) && (o.GetType() == typeof(T))) {
                        return (T)o;
                    }
                }
            } catch {
                // ignore
            }
            return setting.DefaultValue;
        }

        public static void Set<T>(Setting<T> setting, T value) {
            String key = setting.Key;
            // The timer serializes the dictionary under the same lock.
            lock (LockString)
            if (Exist(setting)) {
                // Uses Object.Equals, so setting the same value again schedules no save. Two byte
                // arrays with the same contents are still different objects, so the save is
                // scheduled.
                Boolean triggerSave = !Object.Equals(dic[key], value);
                dic[key] = value;
                if (triggerSave) {
                    TriggerSave(key);
                }
            } else {
                dic.Add(key, value);
                TriggerSave(key);
            }
        }

        public static void Delete<T>(Setting<T> setting) {
            lock (LockString)
            if (Exist(setting)) {
                dic.Remove(setting.Key);
                TriggerSave(setting.Key);
            }
        }

        /// <summary>
        /// These keys hold the values read back from earlier runs, and their defaults apply until
        /// the first Set.
        /// </summary>
        public static Setting<string> LastDeviceID = new Setting<string>("Settings_LastDeviceID", "00000000");
        public static Setting<string> LastDeviceType = new Setting<string>("Settings_LastDeviceType", "Unknow");
        public static Setting<int> OfflineWorkTimes = new Setting<int>("Settings_OfflineWorkTimes", 0);

        public static bool Exist<T>(Setting<T> setting) {
            return dic.ContainsKey(setting.Key);
        }

        public static void Exiting() {
            // Writes pending changes right away, without waiting for the timer.
            OnTimerExpire(null);
        }

        public static int Increase(Setting<int> set) {
            // A missing key reads as the default 0, so the first call stores and returns 1. If 4
            // is stored, it stores and returns 5.
            int i = Get(set);
            Set(set, ++i);
            return i;
        }

        /// <summary>
        /// Returns true for the same reference or for equal length and equal elements under the
        /// default comparer. It returns false when only one array is null.
        /// </summary>
        private static Boolean ArraysEqual<T>(T[] a1, T[] a2) {
            if (ReferenceEquals(a1, a2)) {
                return true;
            }

            if (a1 == null || a2 == null) {
                return false;
            }

            if (a1.Length != a2.Length) {
                return false;
            }

            EqualityComparer<T> comparer = EqualityComparer<T>.Default;
            for (int i = 0; i < a1.Length; i++) {
                if (!comparer.Equals(a1[i], a2[i])) {
                    return false;
                }
            }
            return true;
        }
    }
}
