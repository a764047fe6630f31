/*
 * Keeps the app's sites, menus, device names, settings, messages, log entries and products in one
 * local SQLite file, reached through a shared Database object. The constructor opens the
 * connection and creates every table, so all queries depend on it having run. Outside the
 * constructor, every use of the connection happens inside a lock on one static object, and several
 * savers first read through a getter that takes that lock itself. Site codes, parameter string
 * values and message text are encoded with VMPC before they are written and decoded after they are
 * read, always on clones or on freshly loaded objects. For per-site inputs, outputs, zones and
 * sensors, fixed numbered slots are filled with stored or default names, and each set table
 * narrows those slots through its Get method.
 */
using DraviNor.Model.Beans;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DraviNor.Model
{
    public class Database
    {
        /// <summary>
        /// The one connection this object opens in its constructor; every query below goes through
        /// it.
        /// </summary>
        SQLite.SQLiteConnection database;
        /// <summary>
        /// Static, so all Database objects share one lock, including any built with the public
        /// constructor instead of Instance; each method wraps its connection work in lock on it.
        /// </summary>
        static object locker = new object();

        /// <summary>
        /// Object handed out by Instance; stays null until Instance is first read.
        /// </summary>
        static Database instance;

        /// <summary>
        /// Recomputed on each read by joining the fixed file name to the user's documents folder.
        /// Only the constructor reads it, so the file location is fixed when the connection opens.
        /// </summary>
        string DatabasePath
        {
            get
            {
                var sqliteFilename = "EllelioOptima.db3";
                string documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments); // Documents folder
                var path = System.IO.Path.Combine(documentsPath, sqliteFilename);

                return path;
            }
        }

        /// <summary>
        /// Creates the Database on first read and returns that same object afterwards, so on this
        /// route the file is opened and the tables created once per process.
        /// </summary>
        public static Database Instance
        {
            get
            {
                if (instance == null) instance = new Database();

                return instance;
            }
        }

        /// <summary>
        /// Opens the connection and makes sure every table used below exists; no query can run
        /// before this, which Instance guarantees by constructing first.
        /// </summary>
        public Database()
        {
            // In sqlite-net the second argument is storeDateTimeAsTicks, so DateTime columns such
            // as Vald and Time are stored as tick counts rather than text.
            database = new SQLite.SQLiteConnection(DatabasePath, true);
            // CreateTable creates a missing table and, for an existing one, adds columns the class
            // has gained without dropping any, so rows from earlier runs survive.
            database.CreateTable<Site>();
            database.CreateTable<Parameter>();
            database.CreateTable<Input>();
            database.CreateTable<Output>();
            database.CreateTable<Zone>();
            database.CreateTable<Sensor>();
            database.CreateTable<TempSensor>();
            database.CreateTable<WirelessSensor>();
            database.CreateTable<SensorSet>();
            database.CreateTable<TempSensorSet>();
            database.CreateTable<WirelessSensorSet>();
            database.CreateTable<AnalogInput>();
            database.CreateTable<InputSet>();
            database.CreateTable<AnalogInputSet>();
            database.CreateTable<OutputSet>();
            database.CreateTable<RollerShutterSet>();
            database.CreateTable<RollerShutterGroupSet>();
            database.CreateTable<ZoneSet>();
            database.CreateTable<Product>();
            database.CreateTable<LogItem>();
            database.CreateTable<MenuItem>();
            database.CreateTable<PageItem>();
            database.CreateTable<Message>();
        }

        /// <summary>
        /// This key and the vector below are passed to every VMPC encode and decode call in this
        /// class; values already stored are read back with whatever pair these fields hold at read
        /// time.
        /// </summary>
        string vmpcKey = "VMPC_KEY_PLACEHOLDER";
        string vmpcVector = "VMPC_VECTOR_PLACEHOLDER";

        /// <summary>
        /// Stores a bool as 1 or 0 in Vali. Like every typed saver below, it builds a new Parameter
        /// holding only one value, so saving under a key replaces the whole stored row for that
        /// key.
        /// </summary>
        public void SaveBoolParameter(string key, bool value)
        {
            SaveParameter(new Parameter()
            {
                Key = key,
                Vali = value ? 1 : 0
            });
        }

        /// <summary>
        /// Returns def only when no row has the key. A row reads as true only when Vali is exactly
        /// 1, so a stored 2 or -1 reads as false.
        /// </summary>
        public bool GetBoolParameter(string key, bool def)
        {
            Parameter parameter = GetParameter(key);

            if (parameter != null)
            {
                return parameter.Vali == 1 ? true : false;
            }

            return def;
        }

        /// <summary>
        /// Stores the float as text in Vals, formatted by ToString with the current culture;
        /// GetFloatParameter parses with the current culture too, so the round trip holds while the
        /// culture stays the same.
        /// </summary>
        public void SaveFloatParameter(string key, Single value)
        {
            SaveParameter(new Parameter()
            {
                Key = key,
                Vals = value.ToString()
            });
        }

        /// <summary>
        /// Returns def only when the key is missing. Convert.ToSingle returns 0 for a null string
        /// and throws FormatException for text that is not a number, such as a value saved under
        /// the same key by SaveStringParameter.
        /// </summary>
        public Single GetFloatParameter(string key, Single def)
        {
            Parameter parameter = GetParameter(key);

            if (parameter != null)
            {
                return Convert.ToSingle(parameter.Vals);
            }

            return def;
        }

        /// <summary>
        /// Uses the same Vali column as the bool and byte variants, so a key can be read back
        /// through any of the three getters.
        /// </summary>
        public void SaveIntParameter(string key, Int32 value)
        {
            SaveParameter(new Parameter()
            {
                Key = key,
                Vali = value
            });
        }

        /// <summary>
        /// Returns the raw Vali of the stored row; a key saved as a bool comes back as 1 or 0.
        /// </summary>
        public Int32 GetIntParameter(string key, Int32 def)
        {
            Parameter parameter = GetParameter(key);

            if (parameter != null)
            {
                return parameter.Vali;
            }

            return def;
        }

        public void SaveByteParameter(string key, Byte value)
        {
            SaveParameter(new Parameter()
            {
                Key = key,
                Vali = value
            });
        }

        /// <summary>
        /// Narrows Vali with an unchecked cast that keeps the low eight bits: a stored 300 comes
        /// back as 44 (300 - 256), and -1 comes back as 255.
        /// </summary>
        public Byte GetByteParameter(string key, Byte def)
        {
            Parameter parameter = GetParameter(key);

            if (parameter != null)
            {
                return (byte)parameter.Vali;
            }

            return def;
        }

        /// <summary>
        /// Stores the DateTime in Vald; Vali and Vals keep whatever defaults a new Parameter has.
        /// </summary>
        public void SaveDateParameter(string key, DateTime value)
        {
            SaveParameter(new Parameter()
            {
                Key = key,
                Vald = value
            });
        }

        /// <summary>
        /// Returns Vald of the stored row, or def when the key is absent; a key last written by
        /// another typed saver returns the default Vald of the new Parameter that saver built.
        /// </summary>
        public DateTime GetDateParameter(string key, DateTime def)
        {
            Parameter parameter = GetParameter(key);

            if (parameter != null)
            {
                return parameter.Vald;
            }

            return def;
        }

        /// <summary>
        /// Takes raw text; SaveParameter encodes it before it reaches the table.
        /// </summary>
        public void SaveStringParameter(string key, string value)
        {
            SaveParameter(new Parameter()
            {
                Key = key,
                Vals = value
            });
        }

        /// <summary>
        /// Shortcut that yields null when the key is missing.
        /// </summary>
        public string GetStringParameter(string key) => GetStringParameter(key, null);

        /// <summary>
        /// Returns the decoded Vals, or def when no row has the key; with a null def, a missing key
        /// and a stored null value look the same to the caller.
        /// </summary>
        public string GetStringParameter(string key, string def)
        {
            Parameter parameter = GetParameter(key);

            if (parameter != null)
            {
                return parameter.Vals;
            }

            return def;
        }

        /// <summary>
        /// Loads every parameter row and decodes Vals on each object before returning it. The
        /// objects come fresh from the query, so decoding them in place leaves the table encoded.
        /// </summary>
        public IEnumerable<Parameter> GetParameters()
        {
            lock (locker)
            {
                var lista = (from i in database.Table<Parameter>() select i).ToList();
                // ToList never returns null, so this check always passes, and an empty table
                // yields an empty list.
                if (lista != null)
                {
                    foreach (var item in lista)
                    {
                        item.Vals = VMPC.DecodeString(item.Vals, vmpcKey, vmpcVector);
                    }
                }
                return lista;
            }
        }

        /// <summary>
        /// Returns the first row with the key, with Vals decoded. Every typed getter above and
        /// SaveParameter go through here, so all parameter reads see plain text.
        /// </summary>
        public Parameter GetParameter(string key)
        {
            lock (locker)
            {
                var item = database.Table<Parameter>().FirstOrDefault(x => x.Key == key);
                if (item != null)
                {
                    // Decodes on the loaded object only; the row in the table keeps its encoded
                    // Vals.
                    item.Vals = VMPC.DecodeString(item.Vals, vmpcKey, vmpcVector);
                }
                return item;
            }
        }

        /// <summary>
        /// Upserts by key: encodes a clone, asks GetParameter whether the key already exists, then
        /// updates or inserts the encoded clone.
        /// </summary>
        public void SaveParameter(Parameter parameter)
        {
            // Encoding the clone rather than parameter means a caller that saves and then keeps
            // using its object still holds the readable value.
            var param = parameter.Clone();

            param.Vals = VMPC.EncodeString(param.Vals, vmpcKey, vmpcVector);

            // Runs before this method takes locker, because GetParameter takes the lock itself;
            // the row it returns only chooses between Update and Insert.
            var item = GetParameter(parameter.Key);

            lock (locker)
            {
                if (item != null)
                {
                    database.Update(param);
                }
                else
                {
                    database.Insert(param);
                }
            }
        }

        /// <summary>
        /// Delete&lt;T&gt; in sqlite-net removes the row whose primary key equals the value given
        /// and returns how many rows were deleted.
        /// </summary>
        public int DeleteParameter(string key)
        {
            lock (locker)
            {
                return database.Delete<Parameter>(key);
            }
        }

        /// <summary>
        /// Empties the Parameter table and returns the number of rows removed.
        /// </summary>
        public int DeleteAllParameters()
        {
            lock (locker)
            {
                return database.DeleteAll<Parameter>();
            }
        }

        /// <summary>
        /// Every page item of one site, in Id order; the explicit ordering keeps the result stable
        /// between calls.
        /// </summary>
        public IEnumerable<PageItem> GetSitePageItems(int siteId)
        {
            lock (locker)
            {
                return database.Table<PageItem>().Where(i => i.Site == siteId).OrderBy(i => i.Id).ToList();
            }
        }

        /// <summary>
        /// Item for one site, place and page number, or null when none matches.
        /// </summary>
        public PageItem GetPageItem(int siteId, int place, int pageNo)
        {
            lock (locker)
            {
                return database.Table<PageItem>().Where(i => i.Site == siteId && i.Place == place && i.No == pageNo).FirstOrDefault();
            }
        }

        /// <summary>
        /// A non-zero Id updates that row and 0 inserts. The Id is read after Insert, so any key
        /// sqlite-net writes onto the object during the insert is what the caller gets back.
        /// </summary>
        public int SavePageItem(PageItem pageItem)
        {
            lock (locker)
            {
                if (pageItem.Id != 0)
                {
                    database.Update(pageItem);
                    return pageItem.Id;
                }
                else
                {
                    database.Insert(pageItem);
                    return pageItem.Id;
                }
            }
        }

        public int DeletePageItem(int id)
        {
            lock (locker)
            {
                return database.Delete<PageItem>(id);
            }
        }

        /// <summary>
        /// Raw SQL whose ? placeholder is bound to siteId, so the value travels as a parameter
        /// rather than as part of the text; returns the number of rows deleted.
        /// </summary>
        public int DeleteSitePageItems(int siteId)
        {
            lock (locker)
            {
                return database.CreateCommand("delete from [PageItem] where [Site] = ?", siteId).ExecuteNonQuery();
            }
        }

        public int DeleteAllPageItems()
        {
            lock (locker)
            {
                return database.DeleteAll<PageItem>();
            }
        }

        /// <summary>
        /// Highest PageNo among this site's items at this place whose Type converts to a positive
        /// int. Max runs here as Enumerable.Max over ints, which throws InvalidOperationException
        /// when nothing matches, so at least one such item must exist.
        /// </summary>
        public int GetMenuItemsLastPage(int siteId, int place)
        {
            lock (locker)
            {
                return database.Table<MenuItem>().Where(i => i.Site == siteId && i.Place == place && (int)i.Type > 0).Max(y => y.PageNo);
            }
        }

        /// <summary>
        /// Every menu item of one site and place, in the order the table returns them.
        /// </summary>
        public IEnumerable<MenuItem> GetMenuItems(int siteId, int place)
        {
            lock (locker)
            {
                return database.Table<MenuItem>().Where(i => i.Site == siteId && i.Place == place).ToList();
            }
        }

        /// <summary>
        /// Same query narrowed to one page number.
        /// </summary>
        public IEnumerable<MenuItem> GetMenuItems(int siteId, int place, int pageNo)
        {
            lock (locker)
            {
                return database.Table<MenuItem>().Where(i => i.Site == siteId && i.Place == place && i.PageNo == pageNo).ToList();
            }
        }

        /// <summary>
        /// Menu items at place 0 of one site that have a VoiceSequence.
        /// </summary>
        public IEnumerable<MenuItem> GetMenuItemsVoice(int siteId)
        {
            lock (locker)
            {
                return database.Table<MenuItem>().Where(i => i.Site == siteId && i.Place == 0 && i.VoiceSequence != null).ToList();
            }
        }

        /// <summary>
        /// Null when no item has the Id.
        /// </summary>
        public MenuItem GetMenuItem(int id)
        {
            lock (locker)
            {
                return database.Table<MenuItem>().FirstOrDefault(x => x.Id == id);
            }
        }

        /// <summary>
        /// Searches only place 3 and matches PageNo against the widget id. No site filter is
        /// applied, so the first match in the whole table is returned.
        /// </summary>
        public MenuItem GetMenuItemWidget(int widgetId)
        {
            lock (locker)
            {
                return database.Table<MenuItem>().FirstOrDefault(x => x.Place == 3 && x.PageNo == widgetId);
            }
        }

        /// <summary>
        /// Same save rule as SavePageItem: a non-zero Id updates, 0 inserts, and the Id held
        /// afterwards is returned.
        /// </summary>
        public int SaveMenuItem(MenuItem menuItem)
        {
            lock (locker)
            {
                if (menuItem.Id != 0)
                {
                    database.Update(menuItem);
                    return menuItem.Id;
                }
                else
                {
                    database.Insert(menuItem);
                    return menuItem.Id;
                }
            }
        }

        public int DeleteMenuItem(int id)
        {
            lock (locker)
            {
                return database.Delete<MenuItem>(id);
            }
        }

        /// <summary>
        /// Parameterised delete of every menu item of one site; returns the number of rows removed.
        /// </summary>
        public int DeleteSiteMenuItems(int siteId)
        {
            lock (locker)
            {
                return database.CreateCommand("delete from [MenuItem] where [Site] = ?", siteId).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Clears menu items of all sites at once.
        /// </summary>
        public int DeleteAllMenuItems()
        {
            lock (locker)
            {
                return database.DeleteAll<MenuItem>();
            }
        }

        /// <summary>
        /// Every input set of every site.
        /// </summary>
        public IEnumerable<InputSet> GetInputSets()
        {
            lock (locker)
            {
                // ToList runs the query inside the lock, so no enumeration touches the connection
                // after the lock is released.
                return (from i in database.Table<InputSet>() select i).ToList();
            }
        }

        /// <summary>
        /// Null when the Id is unknown; GetSetInputs relies on this to return an empty list.
        /// </summary>
        public InputSet GetInputSet(int id)
        {
            lock (locker)
            {
                return database.Table<InputSet>().Where(i => i.Id == id).FirstOrDefault();
            }
        }

        /// <summary>
        /// Id 0 inserts and any other value updates; the object's Id after the write is returned.
        /// </summary>
        public int SaveInputSet(InputSet inputSet)
        {
            lock (locker)
            {
                if (inputSet.Id != 0)
                {
                    database.Update(inputSet);
                    return inputSet.Id;
                }
                else
                {
                    database.Insert(inputSet);
                    return inputSet.Id;
                }
            }
        }

        public int DeleteInputSet(int id)
        {
            lock (locker)
            {
                return database.Delete<InputSet>(id);
            }
        }

        /// <summary>
        /// Parameterised delete of every InputSet row of one site.
        /// </summary>
        public int DeleteSiteInputSets(int siteId)
        {
            lock (locker)
            {
                return database.CreateCommand("delete from [InputSet] where [Site] = ?", siteId).ExecuteNonQuery();
            }
        }

        public int DeleteAllInputSets()
        {
            lock (locker)
            {
                return database.DeleteAll<InputSet>();
            }
        }

        /// <summary>
        /// The zone set methods follow the input set pattern: a full list, a lookup by Id that
        /// yields null when missing, an Id-based upsert, and deletes by Id, by site and of
        /// everything.
        /// </summary>
        public IEnumerable<ZoneSet> GetZoneSets()
        {
            lock (locker)
            {
                return (from i in database.Table<ZoneSet>() select i).ToList();
            }
        }

        /// <summary>
        /// GetSetZones reads this to decide which zone slots to return.
        /// </summary>
        public ZoneSet GetZoneSet(int id)
        {
            lock (locker)
            {
                return database.Table<ZoneSet>().Where(i => i.Id == id).FirstOrDefault();
            }
        }

        /// <summary>
        /// Id 0 inserts, any other Id updates that row.
        /// </summary>
        public int SaveZoneSet(ZoneSet zoneSet)
        {
            lock (locker)
            {
                if (zoneSet.Id != 0)
                {
                    database.Update(zoneSet);
                    return zoneSet.Id;
                }
                else
                {
                    database.Insert(zoneSet);
                    return zoneSet.Id;
                }
            }
        }

        public int DeleteZoneSet(int id)
        {
            lock (locker)
            {
                return database.Delete<ZoneSet>(id);
            }
        }

        /// <summary>
        /// Removes every zone set of one site through a bound parameter.
        /// </summary>
        public int DeleteSiteZoneSets(int siteId)
        {
            lock (locker)
            {
                return database.CreateCommand("delete from [ZoneSet] where [Site] = ?", siteId).ExecuteNonQuery();
            }
        }

        public int DeleteAllZoneSets()
        {
            lock (locker)
            {
                return database.DeleteAll<ZoneSet>();
            }
        }

        /// <summary>
        /// Full list of temperature sensor sets, materialised inside the lock.
        /// </summary>
        public IEnumerable<TempSensorSet> GetTempSensorSets()
        {
            lock (locker)
            {
                return (from i in database.Table<TempSensorSet>() select i).ToList();
            }
        }

        /// <summary>
        /// Null when no set has the Id.
        /// </summary>
        public TempSensorSet GetTempSensorSet(int id)
        {
            lock (locker)
            {
                return database.Table<TempSensorSet>().Where(i => i.Id == id).FirstOrDefault();
            }
        }

        /// <summary>
        /// Id 0 inserts, any other Id updates; the Id after the write is returned.
        /// </summary>
        public int SaveTempSensorSet(TempSensorSet tempSensorSet)
        {
            lock (locker)
            {
                if (tempSensorSet.Id != 0)
                {
                    database.Update(tempSensorSet);
                    return tempSensorSet.Id;
                }
                else
                {
                    database.Insert(tempSensorSet);
                    return tempSensorSet.Id;
                }
            }
        }

        public int DeleteTempSensorSet(int id)
        {
            lock (locker)
            {
                return database.Delete<TempSensorSet>(id);
            }
        }

        /// <summary>
        /// Parameterised delete of one site's temperature sensor sets.
        /// </summary>
        public int DeleteSiteTempSensorSets(int siteId)
        {
            lock (locker)
            {
                return database.CreateCommand("delete from [TempSensorSet] where [Site] = ?", siteId).ExecuteNonQuery();
            }
        }

        public int DeleteAllTempSensorSets()
        {
            lock (locker)
            {
                return database.DeleteAll<TempSensorSet>();
            }
        }

        /// <summary>
        /// Finds the sensor for one site and slot. When its name is null or empty, a default built
        /// from the one-based slot is set, so slot 0 shows as 1; this name lives on the returned
        /// object only and is not written back.
        /// </summary>
        public TempSensor GetSiteTempSensor(int siteId, int no)
        {
            lock (locker)
            {
                var item = database.Table<TempSensor>().FirstOrDefault(x => x.Site == siteId && x.No == no);
                if (item != null && string.IsNullOrEmpty(item.Name))
                {
                    item.Name = "Czujnik temperatury " + (no + 1);
                }
                return item;
            }
        }

        /// <summary>
        /// Returns exactly two entries, slots 0 and 1, whether or not rows exist. Each is a new
        /// object with the stored non-empty name or the default, so only Site, Name, No and
        /// Selected are set.
        /// </summary>
        public IEnumerable<TempSensor> GetSiteTempSensors(int siteId)
        {
            lock (locker)
            {
                var tempSensors = database.Table<TempSensor>().Where(i => i.Site == siteId).ToList();
                var list = new List<TempSensor>();
                // The count is fixed at 2, so stored rows whose No is 2 or more never appear here.
                for (byte i = 0; i < 2; i++)
                {
                    var tempSens = tempSensors.FirstOrDefault(j => j.No == i);
                    list.Add(new TempSensor
                    {
                        Site = siteId,
                        Name = tempSens != null && !string.IsNullOrEmpty(tempSens.Name) ? tempSens.Name : "Czujnik temperatury " + (i + 1),
                        No = i,
                        Selected = false
                    });
                }
                return list;
            }
        }

        /// <summary>
        /// Matches the row on Site and No. An existing row gets only its Name changed, and only
        /// when it differs; the other fields of sensor are ignored. With no matching row, sensor is
        /// inserted as given.
        /// </summary>
        public void SaveTempSensor(TempSensor sensor)
        {
            lock (locker)
            {
                var item = database.Table<TempSensor>().FirstOrDefault(x => x.Site == sensor.Site && x.No == sensor.No);
                if (item != null)
                {
                    if (item.Name != sensor.Name)
                    {
                        item.Name = sensor.Name;
                        database.Update(item);
                    }
                }
                else
                {
                    database.Insert(sensor);
                }
            }
        }

        /// <summary>
        /// List position is the slot number: entry 0 names slot 0 and entry 1 names slot 1. Entries
        /// past index 1 are ignored, and a shorter list leaves the remaining slots as stored rather
        /// than clearing them.
        /// </summary>
        public void SaveSiteTempSensors(int siteId, List<string> tempSensors)
        {
            lock (locker)
            {
                // Loaded once so each slot is matched in memory instead of by one query per slot.
                var sensors = database.Table<TempSensor>().Where(i => i.Site == siteId).ToList();
                for (byte i = 0; i < 2; i++)
                {
                    if (tempSensors.Count > i)
                    {
                        var sensor = sensors.FirstOrDefault(j => j.No == i);
                        if (sensor != null)
                        {
                            // Skips the Update when the name is already the same.
                            if (sensor.Name != tempSensors[i])
                            {
                                sensor.Name = tempSensors[i];
                                database.Update(sensor);
                            }
                        }
                        else
                        {
                            database.Insert(new TempSensor
                            {
                                Site = siteId,
                                Name = tempSensors[i],
                                No = i
                            });
                        }
                    }
                }
            }
        }

        public int DeleteAllTempSensors()
        {
            lock (locker)
            {
                return database.DeleteAll<TempSensor>();
            }
        }

        /// <summary>
        /// Full list of sensor sets, materialised inside the lock.
        /// </summary>
        public IEnumerable<SensorSet> GetSensorSets()
        {
            lock (locker)
            {
                return (from i in database.Table<SensorSet>() select i).ToList();
            }
        }

        /// <summary>
        /// Null when the Id is unknown; GetSetSensors returns an empty list in that case.
        /// </summary>
        public SensorSet GetSensorSet(int id)
        {
            lock (locker)
            {
                return database.Table<SensorSet>().Where(i => i.Id == id).FirstOrDefault();
            }
        }

        /// <summary>
        /// Id 0 inserts, any other Id updates.
        /// </summary>
        public int SaveSensorSet(SensorSet sensorSet)
        {
            lock (locker)
            {
                if (sensorSet.Id != 0)
                {
                    database.Update(sensorSet);
                    return sensorSet.Id;
                }
                else
                {
                    database.Insert(sensorSet);
                    return sensorSet.Id;
                }
            }
        }

        public int DeleteSensorSet(int id)
        {
            lock (locker)
            {
                return database.Delete<SensorSet>(id);
            }
        }

        /// <summary>
        /// Parameterised delete of one site's sensor sets.
        /// </summary>
        public int DeleteSiteSensorSets(int siteId)
        {
            lock (locker)
            {
                return database.CreateCommand("delete from [SensorSet] where [Site] = ?", siteId).ExecuteNonQuery();
            }
        }

        public int DeleteAllSensorSets()
        {
            lock (locker)
            {
                return database.DeleteAll<SensorSet>();
            }
        }

        /// <summary>
        /// Full list of wireless sensor sets.
        /// </summary>
        public IEnumerable<WirelessSensorSet> GetWirelessSensorSets()
        {
            lock (locker)
            {
                return (from i in database.Table<WirelessSensorSet>() select i).ToList();
            }
        }

        /// <summary>
        /// Null when the Id is unknown; GetSetWirelessSensors then returns nothing.
        /// </summary>
        public WirelessSensorSet GetWirelessSensorSet(int id)
        {
            lock (locker)
            {
                return database.Table<WirelessSensorSet>().Where(i => i.Id == id).FirstOrDefault();
            }
        }

        /// <summary>
        /// Id 0 inserts, any other Id updates.
        /// </summary>
        public int SaveWirelessSensorSet(WirelessSensorSet wirelessSensorSet)
        {
            lock (locker)
            {
                if (wirelessSensorSet.Id != 0)
                {
                    database.Update(wirelessSensorSet);
                    return wirelessSensorSet.Id;
                }
                else
                {
                    database.Insert(wirelessSensorSet);
                    return wirelessSensorSet.Id;
                }
            }
        }

        public int DeleteWirelessSensorSet(int id)
        {
            lock (locker)
            {
                return database.Delete<WirelessSensorSet>(id);
            }
        }

        /// <summary>
        /// Parameterised delete of one site's wireless sensor sets.
        /// </summary>
        public int DeleteSiteWirelessSensorSets(int siteId)
        {
            lock (locker)
            {
                return database.CreateCommand("delete from [WirelessSensorSet] where [Site] = ?", siteId).ExecuteNonQuery();
            }
        }

        public int DeleteAllWirelessSensorSets()
        {
            lock (locker)
            {
                return database.DeleteAll<WirelessSensorSet>();
            }
        }

        /// <summary>
        /// Full list of analog input sets.
        /// </summary>
        public IEnumerable<AnalogInputSet> GetAnalogInputSets()
        {
            lock (locker)
            {
                return (from i in database.Table<AnalogInputSet>() select i).ToList();
            }
        }

        /// <summary>
        /// Null when no set has the Id.
        /// </summary>
        public AnalogInputSet GetAnalogInputSet(int id)
        {
            lock (locker)
            {
                return database.Table<AnalogInputSet>().Where(i => i.Id == id).FirstOrDefault();
            }
        }

        /// <summary>
        /// Id 0 inserts, any other Id updates.
        /// </summary>
        public int SaveAnalogInputSet(AnalogInputSet analogInputSet)
        {
            lock (locker)
            {
                if (analogInputSet.Id != 0)
                {
                    database.Update(analogInputSet);
                    return analogInputSet.Id;
                }
                else
                {
                    database.Insert(analogInputSet);
                    return analogInputSet.Id;
                }
            }
        }

        public int DeleteAnalogInputSet(int id)
        {
            lock (locker)
            {
                return database.Delete<AnalogInputSet>(id);
            }
        }

        /// <summary>
        /// Parameterised delete of one site's analog input sets.
        /// </summary>
        public int DeleteSiteAnalogInputSets(int siteId)
        {
            lock (locker)
            {
                return database.CreateCommand("delete from [AnalogInputSet] where [Site] = ?", siteId).ExecuteNonQuery();
            }
        }

        public int DeleteAllAnalogInputSets()
        {
            lock (locker)
            {
                return database.DeleteAll<AnalogInputSet>();
            }
        }

        /// <summary>
        /// Full list of output sets.
        /// </summary>
        public IEnumerable<OutputSet> GetOutputSets()
        {
            lock (locker)
            {
                return (from i in database.Table<OutputSet>() select i).ToList();
            }
        }

        /// <summary>
        /// Null when the Id is unknown; GetSetOutputs returns an empty list then.
        /// </summary>
        public OutputSet GetOutputSet(int id)
        {
            lock (locker)
            {
                return database.Table<OutputSet>().Where(i => i.Id == id).FirstOrDefault();
            }
        }

        /// <summary>
        /// Id 0 inserts, any other Id updates.
        /// </summary>
        public int SaveOutputSet(OutputSet outputSet)
        {
            lock (locker)
            {
                if (outputSet.Id != 0)
                {
                    database.Update(outputSet);
                    return outputSet.Id;
                }
                else
                {
                    database.Insert(outputSet);
                    return outputSet.Id;
                }
            }
        }

        public int DeleteOutputSet(int id)
        {
            lock (locker)
            {
                return database.Delete<OutputSet>(id);
            }
        }

        /// <summary>
        /// Parameterised delete of one site's output sets.
        /// </summary>
        public int DeleteSiteOutputSets(int siteId)
        {
            lock (locker)
            {
                return database.CreateCommand("delete from [OutputSet] where [Site] = ?", siteId).ExecuteNonQuery();
            }
        }

        public int DeleteAllOutputSets()
        {
            lock (locker)
            {
                return database.DeleteAll<OutputSet>();
            }
        }

        /// <summary>
        /// Returns every roller shutter set despite the singular name; the overload taking an id
        /// returns one.
        /// </summary>
        public IEnumerable<RollerShutterSet> GetRollerShutterSet()
        {
            lock (locker)
            {
                return (from i in database.Table<RollerShutterSet>() select i).ToList();
            }
        }

        /// <summary>
        /// Null when no set has the Id.
        /// </summary>
        public RollerShutterSet GetRollerShutterSet(int id)
        {
            lock (locker)
            {
                return database.Table<RollerShutterSet>().Where(i => i.Id == id).FirstOrDefault();
            }
        }

        /// <summary>
        /// Id 0 inserts, any other Id updates; the Id held afterwards is returned.
        /// </summary>
        public int SaveRollerShutterSet(RollerShutterSet rollerShutterSet)
        {
            lock (locker)
            {
                if (rollerShutterSet.Id != 0)
                {
                    database.Update(rollerShutterSet);
                    return rollerShutterSet.Id;
                }
                else
                {
                    database.Insert(rollerShutterSet);
                    return rollerShutterSet.Id;
                }
            }
        }

        public int DeleteRollerShutterSet(int id)
        {
            lock (locker)
            {
                return database.Delete<RollerShutterSet>(id);
            }
        }

        /// <summary>
        /// Parameterised delete of one site's roller shutter sets.
        /// </summary>
        public int DeleteSiteRollerShutterSets(int siteId)
        {
            lock (locker)
            {
                return database.CreateCommand("delete from [RollerShutterSet] where [Site] = ?", siteId).ExecuteNonQuery();
            }
        }

        public int DeleteAllRollerShutterSets()
        {
            lock (locker)
            {
                return database.DeleteAll<RollerShutterSet>();
            }
        }

        /// <summary>
        /// Returns every roller shutter group set; the overload with an id returns a single one.
        /// </summary>
        public IEnumerable<RollerShutterGroupSet> GetRollerShutterGroupSet()
        {
            lock (locker)
            {
                return (from i in database.Table<RollerShutterGroupSet>() select i).ToList();
            }
        }

        /// <summary>
        /// Null when no group set has the Id.
        /// </summary>
        public RollerShutterGroupSet GetRollerShutterGroupSet(int id)
        {
            lock (locker)
            {
                return database.Table<RollerShutterGroupSet>().Where(i => i.Id == id).FirstOrDefault();
            }
        }

        /// <summary>
        /// Id 0 inserts, any other Id updates.
        /// </summary>
        public int SaveRollerShutterGroupSet(RollerShutterGroupSet rollerShutterGroupSet)
        {
            lock (locker)
            {
                if (rollerShutterGroupSet.Id != 0)
                {
                    database.Update(rollerShutterGroupSet);
                    return rollerShutterGroupSet.Id;
                }
                else
                {
                    database.Insert(rollerShutterGroupSet);
                    return rollerShutterGroupSet.Id;
                }
            }
        }

        public int DeleteRollerShutterGroupSet(int id)
        {
            lock (locker)
            {
                return database.Delete<RollerShutterGroupSet>(id);
            }
        }

        /// <summary>
        /// Parameterised delete of one site's roller shutter group sets.
        /// </summary>
        public int DeleteSiteRollerShutterGroupSets(int siteId)
        {
            lock (locker)
            {
                return database.CreateCommand("delete from [RollerShutterGroupSet] where [Site] = ?", siteId).ExecuteNonQuery();
            }
        }

        public int DeleteAllRollerShutterGroupSets()
        {
            lock (locker)
            {
                return database.DeleteAll<RollerShutterGroupSet>();
            }
        }

        /// <summary>
        /// Loads every site and decodes Code and TcpCode on each returned object, so callers get
        /// readable values while the table keeps the encoded form.
        /// </summary>
        public IEnumerable<Site> GetSites()
        {
            lock (locker)
            {
                var lista = (from i in database.Table<Site>() select i).ToList();
                if (lista != null)
                {
                    foreach (var item in lista)
                    {
                        item.Code = VMPC.DecodeString(item.Code, vmpcKey, vmpcVector);
                        item.TcpCode = VMPC.DecodeString(item.TcpCode, vmpcKey, vmpcVector);
                    }
                }
                return lista;
            }
        }

        /// <summary>
        /// Counts only sites not flagged IsDemo, so the demo site is left out of the total.
        /// </summary>
        public int GetSitesCnt()
        {
            lock (locker)
            {
                return database.Table<Site>().Where(i => !i.IsDemo).Count();
            }
        }

        /// <summary>
        /// Filters in SQL on TcpCode being non-null. The column holds the value as written by
        /// SaveSite and the setters below, so the test is made on the stored form, before decoding.
        /// </summary>
        public IEnumerable<Site> GetNotNullSites()
        {
            lock (locker)
            {
                // Query<T> maps each result row onto a Site by column name.
                var lista = database.Query<Site>("SELECT * FROM [Site] WHERE [TcpCode] is not null");
                if (lista != null)
                {
                    foreach (var item in lista)
                    {
                        item.Code = VMPC.DecodeString(item.Code, vmpcKey, vmpcVector);
                        item.TcpCode = VMPC.DecodeString(item.TcpCode, vmpcKey, vmpcVector);
                    }
                }
                return lista;
            }
        }

        /// <summary>
        /// Finds a site by Id and decodes both code fields; every SaveSite setter below starts from
        /// this call and so has to encode both fields again before writing.
        /// </summary>
        public Site GetSite(int id)
        {
            lock (locker)
            {
                var item = database.Table<Site>().FirstOrDefault(x => x.Id == id);
                if (item != null)
                {
                    item.Code = VMPC.DecodeString(item.Code, vmpcKey, vmpcVector);
                    item.TcpCode = VMPC.DecodeString(item.TcpCode, vmpcKey, vmpcVector);
                }
                return item;
            }
        }

        /// <summary>
        /// Name is stored unencoded, so it can be compared in the query directly; if names repeat,
        /// the first match wins.
        /// </summary>
        public Site GetSiteByName(string name)
        {
            lock (locker)
            {
                var item = database.Table<Site>().FirstOrDefault(x => x.Name == name);
                if (item != null)
                {
                    item.Code = VMPC.DecodeString(item.Code, vmpcKey, vmpcVector);
                    item.TcpCode = VMPC.DecodeString(item.TcpCode, vmpcKey, vmpcVector);
                }
                return item;
            }
        }

        /// <summary>
        /// Returns null without querying when deviceId is null or empty, so a blank id never
        /// matches a site that stores no device id.
        /// </summary>
        public Site GetSiteByDeviceId(string deviceId)
        {
            lock (locker)
            {
                if (!string.IsNullOrEmpty(deviceId))
                {
                    var item = database.Table<Site>().FirstOrDefault(x => x.DeviceId == deviceId);
                    if (item != null)
                    {
                        item.Code = VMPC.DecodeString(item.Code, vmpcKey, vmpcVector);
                        item.TcpCode = VMPC.DecodeString(item.TcpCode, vmpcKey, vmpcVector);
                    }
                    return item;
                }
                return null;
            }
        }

        /// <summary>
        /// First site flagged IsDemo, with its codes decoded; null when there is none.
        /// </summary>
        public Site GetSiteDemo()
        {
            lock (locker)
            {
                var item = database.Table<Site>().FirstOrDefault(x => x.IsDemo == true);
                if (item != null)
                {
                    item.Code = VMPC.DecodeString(item.Code, vmpcKey, vmpcVector);
                    item.TcpCode = VMPC.DecodeString(item.TcpCode, vmpcKey, vmpcVector);
                }
                return item;
            }
        }

        /// <summary>
        /// Saves a site with Code and TcpCode encoded on a clone, so the caller's object stays
        /// readable. An update returns site.Id; an insert returns s.Id, because any key assigned by
        /// Insert lands on the clone rather than on site.
        /// </summary>
        public int SaveSite(Site site)
        {
            lock (locker)
            {
                // Cloning first keeps the encoded strings off the caller's object.
                var s = site.Clone();
                s.Code = VMPC.EncodeString(site.Code, vmpcKey, vmpcVector);
                s.TcpCode = VMPC.EncodeString(site.TcpCode, vmpcKey, vmpcVector);
                if (site.Id != 0)
                {
                    database.Update(s);
                    return site.Id;
                }
                else
                {
                    database.Insert(s);
                    return s.Id;
                }
            }
        }

        /// <summary>
        /// Sets SaveCode and keeps or clears the stored code: with saveCode true the given code is
        /// encoded and stored, with false Code becomes null. A siteId of 0 makes the method do
        /// nothing.
        /// </summary>
        public void SaveSiteSaveCode(int siteId, bool saveCode, string code)
        {
            lock (locker)
            {
                if (siteId != 0)
                {
                    // GetSite takes locker again; a C# lock is re-entrant on the same thread, so
                    // the nested call does not block. The site comes back with decoded codes.
                    var site = GetSite(siteId);
                    site.SaveCode = saveCode;
                    if (saveCode)
                    {
                        site.Code = VMPC.EncodeString(code, vmpcKey, vmpcVector);
                    }
                    else
                    {
                        site.Code = null;
                    }
                    // TcpCode came back decoded from GetSite, so it is encoded again; writing it
                    // as read would store the readable form, which later reads would then decode a
                    // second time.
                    site.TcpCode = VMPC.EncodeString(site.TcpCode, vmpcKey, vmpcVector);
                    database.Update(site);
                }
            }
        }

        /// <summary>
        /// Changes only Ssid on a stored site; both codes are re-encoded because GetSite handed
        /// them back decoded. A siteId of 0 writes nothing.
        /// </summary>
        public void SaveSiteSsid(int siteId, string ssid)
        {
            lock (locker)
            {
                if (siteId != 0)
                {
                    var site = GetSite(siteId);
                    site.Ssid = ssid;
                    site.Code = VMPC.EncodeString(site.Code, vmpcKey, vmpcVector);
                    site.TcpCode = VMPC.EncodeString(site.TcpCode, vmpcKey, vmpcVector);
                    database.Update(site);
                }
            }
        }

        /// <summary>
        /// Same read, change and re-encode sequence, for DeviceLang.
        /// </summary>
        public void SaveSiteDeviceLang(int siteId, string deviceLang)
        {
            lock (locker)
            {
                if (siteId != 0)
                {
                    var site = GetSite(siteId);
                    site.DeviceLang = deviceLang;
                    site.Code = VMPC.EncodeString(site.Code, vmpcKey, vmpcVector);
                    site.TcpCode = VMPC.EncodeString(site.TcpCode, vmpcKey, vmpcVector);
                    database.Update(site);
                }
            }
        }

        /// <summary>
        /// Same sequence, for DevicePhone.
        /// </summary>
        public void SaveSiteDevicePhone(int siteId, string devicePhone)
        {
            lock (locker)
            {
                if (siteId != 0)
                {
                    var site = GetSite(siteId);
                    site.DevicePhone = devicePhone;
                    site.Code = VMPC.EncodeString(site.Code, vmpcKey, vmpcVector);
                    site.TcpCode = VMPC.EncodeString(site.TcpCode, vmpcKey, vmpcVector);
                    database.Update(site);
                }
            }
        }

        /// <summary>
        /// Same sequence, for CanEditMenu.
        /// </summary>
        public void SaveSiteCanEditMenu(int siteId, bool canEditMenu)
        {
            lock (locker)
            {
                if (siteId != 0)
                {
                    var site = GetSite(siteId);
                    site.CanEditMenu = canEditMenu;
                    site.Code = VMPC.EncodeString(site.Code, vmpcKey, vmpcVector);
                    site.TcpCode = VMPC.EncodeString(site.TcpCode, vmpcKey, vmpcVector);
                    database.Update(site);
                }
            }
        }

        /// <summary>
        /// Deletes the Site row only; the per-site delete methods of the other tables are separate
        /// calls.
        /// </summary>
        public int DeleteSite(int id)
        {
            lock (locker)
            {
                return database.Delete<Site>(id);
            }
        }

        public int DeleteAllSites()
        {
            lock (locker)
            {
                return database.DeleteAll<Site>();
            }
        }

        /// <summary>
        /// Stored input row for one site and number, or null; unlike GetSiteInputs it fills in no
        /// default name.
        /// </summary>
        public Input GetSiteInput(int siteId, int no)
        {
            lock (locker)
            {
                return database.Table<Input>().Where(i => i.Site == siteId && i.No == no).FirstOrDefault();
            }
        }

        /// <summary>
        /// Builds one entry per input slot, 64 when neo64 is true and 32 otherwise, with the stored
        /// name when a row exists and "Wejście " plus the one-based number when not, so slot 0
        /// becomes "Wejście 1". A stored empty name is kept as is. Each entry starts with Selected
        /// false and State 11.
        /// </summary>
        public IEnumerable<Input> GetSiteInputs(int siteId, bool neo64)
        {
            lock (locker)
            {
                var list = new List<Input>();
                var site = database.Table<Input>().Where(i => i.Site == siteId).ToList();
                // ToList never returns null, so the slots are always filled.
                if (site != null)
                {
                    for (byte i = 0; i < (neo64 ? 64 : 32); i++)
                    {
                        var inp = site.FirstOrDefault(j => j.No == i);
                        list.Add(new Input
                        {
                            Site = siteId,
                            Name = inp != null ? inp.Name : "Wejście " + (i + 1),
                            No = i,
                            Selected = false,
                            State = 11
                        });
                    }
                }
                return list;
            }
        }

        /// <summary>
        /// Returns only the input slots for which set.Get(i) is true, for the input set with setId.
        /// An unknown setId, or one not above 0, gives an empty list. These entries carry no Site
        /// value.
        /// </summary>
        public IEnumerable<Input> GetSetInputs(int siteId, int setId, bool neo64)
        {
            lock (locker)
            {
                var list = new List<Input>();
                // Called while locker is held; the re-entrant lock lets GetInputSet take it again.
                var set = GetInputSet(setId);
                if (set != null)
                {
                    var inputs = database.Table<Input>().Where(i => i.Site == siteId).ToList();
                    for (byte i = 0; i < (neo64 ? 64 : 32); i++)
                    {
                        var inp = inputs.FirstOrDefault(j => j.No == i);
                        if (setId > 0 && set.Get(i))
                        {
                            list.Add(new Input
                            {
                                Name = inp != null ? inp.Name : "Wejście " + (i + 1),
                                No = i,
                                Selected = false,
                                State = 11
                            });
                        }
                    }
                }
                return list;
            }
        }

        /// <summary>
        /// Upserts one input keyed by site and slot. A non-zero Id updates that row. Otherwise an
        /// existing row with the same Site and No lends its Id to input, so the update replaces it
        /// instead of adding a duplicate; with no such row the input is inserted.
        /// </summary>
        public int SaveInput(Input input)
        {
            lock (locker)
            {
                if (input.Id != 0)
                {
                    database.Update(input);
                    return input.Id;
                }
                var inp = database.Table<Input>().FirstOrDefault(x => x.Site == input.Site && x.No == input.No);
                if (inp != null)
                {
                    // Writes the found Id onto the caller's object, which the caller also gets as
                    // the return value.
                    input.Id = inp.Id;
                    database.Update(input);
                    return input.Id;
                }
                else
                {
                    database.Insert(input);
                    return input.Id;
                }
            }
        }

        /// <summary>
        /// Names inputs by list position: entry i names slot i, for up to 64 entries whatever the
        /// board size. An unchanged name causes no write, and slots past the end of the list stay
        /// as stored.
        /// </summary>
        public void SaveSiteInputs(int siteId, List<string> inputs)
        {
            lock (locker)
            {
                var site = database.Table<Input>().Where(i => i.Site == siteId).ToList();
                for (byte i = 0; i < 64; i++)
                {
                    if (inputs.Count > i)
                    {
                        var inp = site.FirstOrDefault(j => j.No == i);
                        if (inp != null)
                        {
                            if (inp.Name != inputs[i])
                            {
                                inp.Name = inputs[i];
                                database.Update(inp);
                            }
                        }
                        else
                        {
                            database.Insert(new Input
                            {
                                Site = siteId,
                                Name = inputs[i],
                                No = i
                            });
                        }
                    }
                }
            }
        }

        public int DeleteAllInputs()
        {
            lock (locker)
            {
                return database.DeleteAll<Input>();
            }
        }

        /// <summary>
        /// Stored output row for one site and number, or null, with no default name.
        /// </summary>
        public Output GetSiteOutput(int siteId, int no)
        {
            lock (locker)
            {
                var item = database.Table<Output>().Where(i => i.Site == siteId && i.No == no).FirstOrDefault();
                return item;
            }
        }

        /// <summary>
        /// One entry per output slot, 48 with neo64 and 32 without, each with Selected false and
        /// State 11. A stored non-empty name wins; otherwise the last eight slots get "TPR4: n" or
        /// "RF4: n" with n from 1 to 4, and the rest "Wyjście " plus the one-based slot.
        /// </summary>
        public IEnumerable<Output> GetSiteOutputs(int siteId, bool neo64)
        {
            lock (locker)
            {
                var site = database.Table<Output>().Where(i => i.Site == siteId).ToList();
                var list = new List<Output>();
                for (byte i = 0; i < (neo64 ? 48 : 32); i++)
                {
                    var inp = site.FirstOrDefault(j => j.No == i);
                    var s = new Output
                    {
                        Site = siteId,
                        No = i,
                        Selected = false,
                        State = 11
                    };
                    if (inp != null && !string.IsNullOrEmpty(inp.Name))
                    {
                        s.Name = inp.Name;
                    }
                    else if (neo64)
                    {
                        // neo64 layout: slots 40-43 map to TPR4 1-4 (40 - 39 = 1) and slots 44-47
                        // to RF4 1-4 (47 - 43 = 4).
                        if (i >= 40 && i <= 43)
                        {
                            s.Name = "TPR4: " + (i - 39);
                        }
                        else if (i >= 44 && i <= 47)
                        {
                            s.Name = "RF4: " + (i - 43);
                        }
                        else
                        {
                            s.Name = "Wyjście " + (i + 1);
                        }
                    }
                    else
                    {
                        // 32-slot layout: the same eight names sit on slots 24-31, so slot 24
                        // gives "TPR4: 1", slot 31 gives "RF4: 4" and slot 5 gives "Wyjście 6".
                        if (i >= 24 && i <= 27)
                        {
                            s.Name = "TPR4: " + (i - 23);
                        }
                        else if (i >= 28 && i <= 31)
                        {
                            s.Name = "RF4: " + (i - 27);
                        }
                        else
                        {
                            s.Name = "Wyjście " + (i + 1);
                        }
                    }
                    list.Add(s);
                }
                return list;
            }
        }

        /// <summary>
        /// Output slots for which set.Get(i) is true in output set setId, named by the same rules
        /// as GetSiteOutputs. These entries start with State 0 rather than 11 and carry no Site
        /// value; a missing set, or a setId not above 0, gives an empty list.
        /// </summary>
        public IEnumerable<Output> GetSetOutputs(int siteId, int setId, bool neo64)
        {
            lock (locker)
            {
                var list = new List<Output>();
                var set = GetOutputSet(setId);
                if (set != null)
                {
                    var outputs = database.Table<Output>().Where(i => i.Site == siteId).ToList();
                    for (byte i = 0; i < (neo64 ? 48 : 32); i++)
                    {
                        var inp = outputs.FirstOrDefault(j => j.No == i);
                        if (setId > 0 && set.Get(i))
                        {
                            var s = new Output
                            {
                                No = i,
                                Selected = false,
                                State = 0
                            };
                            if (inp != null && !string.IsNullOrEmpty(inp.Name))
                            {
                                s.Name = inp.Name;
                            }
                            else if (neo64)
                            {
                                if (i >= 40 && i <= 43)
                                {
                                    s.Name = "TPR4: " + (i - 39);
                                }
                                else if (i >= 44 && i <= 47)
                                {
                                    s.Name = "RF4: " + (i - 43);
                                }
                                else
                                {
                                    s.Name = "Wyjście " + (i + 1);
                                }
                            }
                            else
                            {
                                if (i >= 24 && i <= 27)
                                {
                                    s.Name = "TPR4: " + (i - 23);
                                }
                                else if (i >= 28 && i <= 31)
                                {
                                    s.Name = "RF4: " + (i - 27);
                                }
                                else
                                {
                                    s.Name = "Wyjście " + (i + 1);
                                }
                            }

                            list.Add(s);
                        }
                    }
                }
                return list;
            }
        }

        /// <summary>
        /// Same three-way upsert as SaveInput: a non-zero Id updates, an existing Site and No match
        /// lends its Id, otherwise the output is inserted.
        /// </summary>
        public int SaveOutput(Output output)
        {
            lock (locker)
            {
                if (output.Id != 0)
                {
                    database.Update(output);
                    return output.Id;
                }
                var inp = database.Table<Output>().FirstOrDefault(x => x.Site == output.Site && x.No == output.No);
                if (inp != null)
                {
                    output.Id = inp.Id;
                    database.Update(output);
                    return output.Id;
                }
                else
                {
                    database.Insert(output);
                    return output.Id;
                }
            }
        }

        /// <summary>
        /// Names outputs by list position, for up to 48 entries, the larger slot count of
        /// GetSiteOutputs; unchanged names cause no write.
        /// </summary>
        public void SaveSiteOutputs(int siteId, List<string> outputs)
        {
            lock (locker)
            {
                var site = database.Table<Output>().Where(i => i.Site == siteId).ToList();
                for (byte i = 0; i < 48; i++)
                {
                    if (outputs.Count > i)
                    {
                        var inp = site.FirstOrDefault(j => j.No == i);
                        if (inp != null)
                        {
                            if (inp.Name != outputs[i])
                            {
                                inp.Name = outputs[i];
                                database.Update(inp);
                            }
                        }
                        else
                        {
                            database.Insert(new Output
                            {
                                Site = siteId,
                                Name = outputs[i],
                                No = i
                            });
                        }
                    }
                }
            }
        }

        public int DeleteAllOutputs()
        {
            lock (locker)
            {
                return database.DeleteAll<Output>();
            }
        }

        /// <summary>
        /// Stored zone row or null.
        /// </summary>
        public Zone GetSiteZone(int siteId, int no)
        {
            lock (locker)
            {
                return database.Table<Zone>().Where(i => i.Site == siteId && i.No == no).FirstOrDefault();
            }
        }

        /// <summary>
        /// Four zone slots with neo64 and two without; a missing row gives an empty-string name.
        /// IsAlarm, IsArmed and IsNightArmed always start false in these entries.
        /// </summary>
        public IEnumerable<Zone> GetSiteZones(int siteId, bool neo64)
        {
            lock (locker)
            {
                var zones = database.Table<Zone>().Where(i => i.Site == siteId).ToList();
                var list = new List<Zone>();
                for (byte i = 0; i < (neo64 ? 4 : 2); i++)
                {
                    var zone = zones.FirstOrDefault(j => j.No == i);
                    list.Add(new Zone
                    {
                        Site = siteId,
                        Name = zone != null ? zone.Name : "",
                        No = i,
                        Selected = false,
                        IsAlarm = false,
                        IsArmed = false,
                        IsNightArmed = false,
                    });
                }
                return list;
            }
        }

        /// <summary>
        /// Zones for which set.Get(i) is true in zone set setId, named as in GetSiteZones but with
        /// no Site value; an unknown set or a setId not above 0 yields nothing.
        /// </summary>
        public IEnumerable<Zone> GetSetZones(int siteId, int setId, bool neo64)
        {
            lock (locker)
            {
                var list = new List<Zone>();
                var set = GetZoneSet(setId);
                if (set != null)
                {
                    var zones = database.Table<Zone>().Where(i => i.Site == siteId).ToList();
                    for (byte i = 0; i < (neo64 ? 4 : 2); i++)
                    {
                        var zone = zones.FirstOrDefault(j => j.No == i);
                        if (setId > 0 && set.Get(i))
                        {
                            list.Add(new Zone
                            {
                                Name = zone != null ? zone.Name : "",
                                No = i,
                                Selected = false,
                                IsAlarm = false,
                                IsArmed = false,
                                IsNightArmed = false,
                            });
                        }
                    }
                }
                return list;
            }
        }

        /// <summary>
        /// Three-way upsert keyed by Site and No, as in SaveInput; the zone object gets the Id of a
        /// matched row.
        /// </summary>
        public int SaveZone(Zone zone)
        {
            lock (locker)
            {
                if (zone.Id != 0)
                {
                    database.Update(zone);
                    return zone.Id;
                }
                var z = database.Table<Zone>().FirstOrDefault(x => x.Site == zone.Site && x.No == zone.No);
                if (z != null)
                {
                    zone.Id = z.Id;
                    database.Update(zone);
                    return zone.Id;
                }
                else
                {
                    database.Insert(zone);
                    return zone.Id;
                }
            }
        }

        /// <summary>
        /// Names zones by list position, for up to four entries, the larger of the two zone counts.
        /// </summary>
        public void SaveSiteZones(int siteId, List<string> zones)
        {
            lock (locker)
            {
                var site = database.Table<Zone>().Where(i => i.Site == siteId).ToList();
                for (byte i = 0; i < 4; i++)
                {
                    if (zones.Count > i)
                    {
                        var zon = site.FirstOrDefault(j => j.No == i);
                        if (zon != null)
                        {
                            if (zon.Name != zones[i])
                            {
                                zon.Name = zones[i];
                                database.Update(zon);
                            }
                        }
                        else
                        {
                            database.Insert(new Zone
                            {
                                Site = siteId,
                                Name = zones[i],
                                No = i,
                            });
                        }
                    }
                }
            }
        }

        public int DeleteAllZones()
        {
            lock (locker)
            {
                return database.DeleteAll<Zone>();
            }
        }

        /// <summary>
        /// Sensor lookup keyed by site, type and slot; an empty name is replaced by "Sensor " plus
        /// the one-based slot on the returned object only.
        /// </summary>
        public Sensor GetSiteSensor(int siteId, byte type, int no)
        {
            lock (locker)
            {
                var item = database.Table<Sensor>().FirstOrDefault(x => x.Site == siteId && x.Type == type && x.No == no);
                if (item != null && string.IsNullOrEmpty(item.Name))
                {
                    item.Name = "Sensor " + (no + 1);
                }
                return item;
            }
        }

        /// <summary>
        /// Type 6 or 7 yields a single slot, every other type eight. Each entry holds the stored
        /// non-empty name or "Sensor n" with n = slot + 1.
        /// </summary>
        public IEnumerable<Sensor> GetSiteSensors(int siteId, byte type)
        {
            lock (locker)
            {
                var cnt = (type == 7 || type == 6) ? 1 : 8;
                var sensors = database.Table<Sensor>().Where(i => i.Site == siteId && i.Type == type).ToList();
                var list = new List<Sensor>();
                for (byte i = 0; i < cnt; i++)
                {
                    var sensor = sensors.FirstOrDefault(j => j.No == i);
                    list.Add(new Sensor
                    {
                        Site = siteId,
                        Type = type,
                        Name = sensor != null && !string.IsNullOrEmpty(sensor.Name) ? sensor.Name : "Sensor " + (i + 1),
                        No = i,
                        Selected = false
                    });
                }
                return list;
            }
        }

        /// <summary>
        /// Same slot count rule as GetSiteSensors, kept to the slots set.Get(i) marks in sensor set
        /// setId. The type's rows are read before the set is checked, so a missing set still costs
        /// one query.
        /// </summary>
        public IEnumerable<Sensor> GetSetSensors(int siteId, int setId, byte type)
        {
            lock (locker)
            {
                var sensors = database.Table<Sensor>().Where(i => i.Site == siteId && i.Type == type).ToList();
                var list = new List<Sensor>();
                var set = GetSensorSet(setId);
                if (set != null)
                {
                    var cnt = (type == 7 || type == 6) ? 1 : 8;
                    for (byte i = 0; i < cnt; i++)
                    {
                        if (setId > 0 && set.Get(i))
                        {
                            var sensor = sensors.FirstOrDefault(j => j.No == i);
                            list.Add(new Sensor
                            {
                                Site = siteId,
                                Type = type,
                                Name = sensor != null && !string.IsNullOrEmpty(sensor.Name) ? sensor.Name : "Sensor " + (i + 1),
                                No = i,
                                Selected = false
                            });
                        }
                    }
                }
                return list;
            }
        }

        /// <summary>
        /// Matches on Site, Type and No; a found row gets only its Name updated, and only when it
        /// differs. Without a match the sensor is inserted whole.
        /// </summary>
        public void SaveSensor(Sensor sensor)
        {
            lock (locker)
            {
                var item = database.Table<Sensor>().FirstOrDefault(x => x.Site == sensor.Site && x.Type == sensor.Type && x.No == sensor.No);
                if (item != null)
                {
                    if (item.Name != sensor.Name)
                    {
                        item.Name = sensor.Name;
                        database.Update(item);
                    }
                }
                else
                {
                    database.Insert(sensor);
                }
            }
        }

        /// <summary>
        /// Names up to eight slots of one type by list position, even for types 6 and 7, whose
        /// getters show only slot 0.
        /// </summary>
        public void SaveSiteSensors(int siteId, byte type, List<string> sensors)
        {
            lock (locker)
            {
                var sens = database.Table<Sensor>().Where(i => i.Site == siteId && i.Type == type).ToList();
                for (byte i = 0; i < 8; i++)
                {
                    if (sensors.Count > i)
                    {
                        var sensor = sens.FirstOrDefault(j => j.No == i);
                        if (sensor != null)
                        {
                            if (sensor.Name != sensors[i])
                            {
                                sensor.Name = sensors[i];
                                database.Update(sensor);
                            }
                        }
                        else
                        {
                            database.Insert(new Sensor
                            {
                                Site = siteId,
                                Type = type,
                                Name = sensors[i],
                                No = i
                            });
                        }
                    }
                }
            }
        }

        public int DeleteAllSensors()
        {
            lock (locker)
            {
                return database.DeleteAll<Sensor>();
            }
        }

        /// <summary>
        /// Lookup with a default for an empty name: slots 0 and 1 use the first prefix with number
        /// slot + 1, and later slots the second prefix with numbering restarting at 1, so slot 2
        /// gives "Czujnik bezprzewodowy 1".
        /// </summary>
        public WirelessSensor GetSiteWirelessSensor(int siteId, int no)
        {
            lock (locker)
            {
                var item = database.Table<WirelessSensor>().FirstOrDefault(x => x.Site == siteId && x.No == no);
                if (item != null && string.IsNullOrEmpty(item.Name))
                {
                    item.Name = no < 2 ? "Czujnik przewodowy " + (no + 1) : "Czujnik bezprzewodowy " + (no - 1);
                }
                return item;
            }
        }

        /// <summary>
        /// Six slots, 0 to 5, named as in GetSiteWirelessSensor: slots 0 and 1 become numbers 1 and
        /// 2 of the first prefix, slots 2 to 5 numbers 1 to 4 of the second.
        /// </summary>
        public IEnumerable<WirelessSensor> GetSiteWirelessSensors(int siteId)
        {
            lock (locker)
            {
                var sensors = database.Table<WirelessSensor>().Where(i => i.Site == siteId).ToList();
                var list = new List<WirelessSensor>();
                for (byte i = 0; i < 6; i++)
                {
                    var sensor = sensors.FirstOrDefault(j => j.No == i);
                    list.Add(new WirelessSensor
                    {
                        Site = siteId,
                        Name = sensor != null && !string.IsNullOrEmpty(sensor.Name) ? sensor.Name : i < 2 ? "Czujnik przewodowy " + (i + 1) : "Czujnik bezprzewodowy " + (i - 1),
                        No = i,
                        Selected = false
                    });
                }
                return list;
            }
        }

        /// <summary>
        /// Slots chosen by set.Get(i) in wireless sensor set setId, with the same naming; an
        /// unknown set or a setId not above 0 gives an empty list.
        /// </summary>
        public IEnumerable<WirelessSensor> GetSetWirelessSensors(int siteId, int setId)
        {
            lock (locker)
            {
                var list = new List<WirelessSensor>();
                var set = GetWirelessSensorSet(setId);
                if (set != null)
                {
                    var sensors = database.Table<WirelessSensor>().Where(i => i.Site == siteId).ToList();
                    for (byte i = 0; i < 6; i++)
                    {
                        if (setId > 0 && set.Get(i))
                        {
                            var sensor = sensors.FirstOrDefault(j => j.No == i);
                            list.Add(new WirelessSensor
                            {
                                Site = siteId,
                                Name = sensor != null && !string.IsNullOrEmpty(sensor.Name) ? sensor.Name : i < 2 ? "Czujnik przewodowy " + (i + 1) : "Czujnik bezprzewodowy " + (i - 1),
                                No = i,
                                Selected = false
                            });
                        }
                    }
                }
                return list;
            }
        }

        /// <summary>
        /// Matches on Site and No; a found row gets only its Name updated when it differs,
        /// otherwise the sensor is inserted.
        /// </summary>
        public void SaveWirelessSensor(WirelessSensor sensor)
        {
            lock (locker)
            {
                var item = database.Table<WirelessSensor>().FirstOrDefault(x => x.Site == sensor.Site && x.No == sensor.No);
                if (item != null)
                {
                    if (item.Name != sensor.Name)
                    {
                        item.Name = sensor.Name;
                        database.Update(item);
                    }
                }
                else
                {
                    database.Insert(sensor);
                }
            }
        }

        /// <summary>
        /// Names the six slots by list position; entries past index 5 are ignored.
        /// </summary>
        public void SaveSiteWirelessSensors(int siteId, List<string> wirelessSensors)
        {
            lock (locker)
            {
                var sensors = database.Table<WirelessSensor>().Where(i => i.Site == siteId).ToList();
                for (byte i = 0; i < 6; i++)
                {
                    if (wirelessSensors.Count > i)
                    {
                        var sensor = sensors.FirstOrDefault(j => j.No == i);
                        if (sensor != null)
                        {
                            if (sensor.Name != wirelessSensors[i])
                            {
                                sensor.Name = wirelessSensors[i];
                                database.Update(sensor);
                            }
                        }
                        else
                        {
                            database.Insert(new WirelessSensor
                            {
                                Site = siteId,
                                Name = wirelessSensors[i],
                                No = i
                            });
                        }
                    }
                }
            }
        }

        public int DeleteAllWirelessSensors()
        {
            lock (locker)
            {
                return database.DeleteAll<WirelessSensor>();
            }
        }

        /// <summary>
        /// Analog input lookup; an empty name is replaced by the fixed "Wejście analogowe", with no
        /// slot number, on the returned object only.
        /// </summary>
        public AnalogInput GetSiteAnalogInput(int siteId, int no)
        {
            lock (locker)
            {
                var item = database.Table<AnalogInput>().FirstOrDefault(x => x.Site == siteId && x.No == no);
                if (item != null && string.IsNullOrEmpty(item.Name))
                {
                    item.Name = "Wejście analogowe";
                }
                return item;
            }
        }

        /// <summary>
        /// Two slots; a stored row's name is used even when empty, and missing rows get the fixed
        /// default.
        /// </summary>
        public IEnumerable<AnalogInput> GetSiteAnalogInputs(int siteId)
        {
            lock (locker)
            {
                var analogInputs = database.Table<AnalogInput>().Where(i => i.Site == siteId).ToList();
                var list = new List<AnalogInput>();
                for (byte i = 0; i < 2; i++)
                {
                    var analogInput = analogInputs.FirstOrDefault(j => j.No == i);
                    list.Add(new AnalogInput
                    {
                        Site = siteId,
                        Name = analogInput != null ? analogInput.Name : "Wejście analogowe",
                        No = i,
                        Selected = false
                    });
                }
                return list;
            }
        }

        /// <summary>
        /// Matches on Site and No; updates only a changed Name, or inserts analogInput when no row
        /// matches.
        /// </summary>
        public void SaveAnalogInput(AnalogInput analogInput)
        {
            lock (locker)
            {
                var item = database.Table<AnalogInput>().FirstOrDefault(x => x.Site == analogInput.Site && x.No == analogInput.No);
                if (item != null)
                {
                    if (item.Name != analogInput.Name)
                    {
                        item.Name = analogInput.Name;
                        database.Update(item);
                    }
                }
                else
                {
                    database.Insert(analogInput);
                }
            }
        }

        /// <summary>
        /// Only the first list entry is applied, to slot 0, because the loop stops at 1, while
        /// GetSiteAnalogInputs still lists two slots.
        /// </summary>
        public void SaveSiteAnalogInputs(int siteId, List<string> analogInputs)
        {
            lock (locker)
            {
                var sensors = database.Table<AnalogInput>().Where(i => i.Site == siteId).ToList();
                for (byte i = 0; i < 1; i++)
                {
                    if (analogInputs.Count > i)
                    {
                        var sensor = sensors.FirstOrDefault(j => j.No == i);
                        if (sensor != null)
                        {
                            if (sensor.Name != analogInputs[i])
                            {
                                sensor.Name = analogInputs[i];
                                database.Update(sensor);
                            }
                        }
                        else
                        {
                            database.Insert(new AnalogInput
                            {
                                Site = siteId,
                                Name = analogInputs[i],
                                No = i
                            });
                        }
                    }
                }
            }
        }

        public int DeleteAllAnalogInputs()
        {
            lock (locker)
            {
                return database.DeleteAll<AnalogInput>();
            }
        }

        /// <summary>
        /// Messages of one site, newest Time first, with Text decoded on each returned object. A
        /// type of -1 means every type; any other value keeps only messages whose Type converts to
        /// that int.
        /// </summary>
        public IEnumerable<Message> GetMessages(int siteId, int type)
        {
            lock (locker)
            {
                List<Message> lista = null;
                if (type != -1)
                {
                    lista = (from i in database.Table<Message>() where i.Site == siteId && (int)i.Type == type select i).OrderByDescending(i => i.Time).ToList();
                }
                else
                {
                    lista = (from i in database.Table<Message>() where i.Site == siteId select i).OrderByDescending(i => i.Time).ToList();
                }
                if (lista != null)
                {
                    foreach (var item in lista)
                    {
                        item.Text = VMPC.DecodeString(item.Text, vmpcKey, vmpcVector);
                    }
                }
                return lista;
            }
        }

        /// <summary>
        /// Loads one message by Id and decodes its Text; SaveMessage uses it to tell stored
        /// messages from new ones.
        /// </summary>
        public Message GetMessage(int id)
        {
            lock (locker)
            {
                var item = database.Table<Message>().FirstOrDefault(x => x.Id == id);
                if (item != null)
                {
                    item.Text = VMPC.DecodeString(item.Text, vmpcKey, vmpcVector);
                }
                return item;
            }
        }

        /// <summary>
        /// Upserts by Id: the clone gets the encoded Text so the caller's object stays readable,
        /// GetMessage checks for an existing row before this method takes locker, and the clone is
        /// then updated or inserted.
        /// </summary>
        public void SaveMessage(Message message)
        {
            var mess = message.Clone();

            mess.Text = VMPC.EncodeString(mess.Text, vmpcKey, vmpcVector);

            var item = GetMessage(mess.Id);

            lock (locker)
            {
                if (item != null)
                {
                    database.Update(mess);
                }
                else
                {
                    database.Insert(mess);
                }
            }
        }

        /// <summary>
        /// Removes one message by primary key and returns the count deleted.
        /// </summary>
        public int DeleteMessage(int id)
        {
            lock (locker)
            {
                return database.Delete<Message>(id);
            }
        }

        /// <summary>
        /// A type of -1 removes all of the site's messages, any other value only those of that
        /// type; both branches bind their values through ? placeholders.
        /// </summary>
        public int DeleteSiteMessages(int siteId, int type)
        {
            lock (locker)
            {
                if (type != -1)
                {
                    return database.CreateCommand("delete from [Message] where Site = ? and type = ?", siteId, type).ExecuteNonQuery();
                }
                else
                {
                    return database.CreateCommand("delete from [Message] where Site = ?", siteId).ExecuteNonQuery();
                }
            }
        }

        public int DeleteOldMessages(int days)
        {
            lock (locker)
            {
                return database.CreateCommand("delete from [Message] where [Time] < DATEADD(day,?,GETDATE())", days).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Clears messages of every site and type.
        /// </summary>
        public int DeleteAllMessages()
        {
            lock (locker)
            {
                return database.DeleteAll<Message>();
            }
        }

        /// <summary>
        /// Log entries from the last day by the local clock, newest first; older rows stay in the
        /// table but are not returned.
        /// </summary>
        public IEnumerable<LogItem> GetLogItems()
        {
            lock (locker)
            {
                // Computed in C# and passed into the query, so the cutoff is fixed at call time.
                var timestamp = DateTime.Now.AddDays(-1);
                return (from l in database.Table<LogItem>() where l.Time > timestamp orderby l.Time descending select l).ToList();
            }
        }

        /// <summary>
        /// Same one-day window and order, kept to one Type value.
        /// </summary>
        public IEnumerable<LogItem> GetLogItems(int type)
        {
            lock (locker)
            {
                var timestamp = DateTime.Now.AddDays(-1);
                return (from l in database.Table<LogItem>() where l.Time > timestamp && (int)l.Type == type orderby l.Time descending select l).ToList();
            }
        }

        /// <summary>
        /// Compares Id after a cast to long so that the long argument can be matched; null when
        /// absent.
        /// </summary>
        public LogItem GetLogItem(long id)
        {
            lock (locker)
            {
                return database.Table<LogItem>().Where(l => (long)l.Id == id).FirstOrDefault();
            }
        }

        /// <summary>
        /// Upsert keyed by Id; the existence check goes through GetLogItem, which locks on its own,
        /// before this method takes locker.
        /// </summary>
        public void SaveLogItem(LogItem logItem)
        {
            var item = GetLogItem(logItem.Id);
            lock (locker)
            {
                if (item != null)
                {
                    database.Update(logItem);
                }
                else
                {
                    database.Insert(logItem);
                }
            }
        }

        public int DeleteLogItem(long id)
        {
            lock (locker)
            {
                return database.Delete<LogItem>(id);
            }
        }

        /// <summary>
        /// Keeps every row whose Type is 4 and removes all others; the returned count covers only
        /// the removed rows.
        /// </summary>
        public int DeleteAllLogItems()
        {
            lock (locker)
            {
                return database.CreateCommand("delete from [LogItem] where [Type] != 4").ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Rows of Type 4 are left out of this age-based delete as well.
        /// </summary>
        public int DeleteOldLogItems(int days)
        {
            lock (locker)
            {
                return database.CreateCommand("delete from [LogItem] where [Type] != 4 and [Time] < DATEADD(day,?,GETDATE())", days).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Removes rows of Type 5 only.
        /// </summary>
        public int DeleteTraceLogItems()
        {
            lock (locker)
            {
                return database.CreateCommand("delete from [LogItem] where [Type] = 5").ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Every stored product.
        /// </summary>
        public IEnumerable<Product> GetProducts()
        {
            lock (locker)
            {
                return (from i in database.Table<Product>() select i).ToList();
            }
        }

        /// <summary>
        /// Products are found by ProductIdentifier, not by a numeric Id; null when nothing matches.
        /// </summary>
        public Product GetProduct(string id)
        {
            lock (locker)
            {
                return database.Table<Product>().Where(x => x.ProductIdentifier == id).FirstOrDefault();
            }
        }

        /// <summary>
        /// Upsert keyed by ProductIdentifier; GetProduct locks on its own, so the check runs before
        /// locker is taken here.
        /// </summary>
        public void SaveProduct(Product product)
        {
            var item = GetProduct(product.ProductIdentifier);
            lock (locker)
            {
                if (item != null)
                {
                    database.Update(product);
                }
                else
                {
                    database.Insert(product);
                }
            }
        }

        /// <summary>
        /// Delete&lt;Product&gt; matches id against the table's primary key; the deleted row count
        /// is discarded, so callers cannot tell whether anything was removed.
        /// </summary>
        public void DeleteProduct(string id)
        {
            lock (locker)
            {
                database.Delete<Product>(id);
            }
        }

        /// <summary>
        /// Clears the Product table and returns how many rows were removed.
        /// </summary>
        public int DeleteAllProducts()
        {
            lock (locker)
            {
                return database.DeleteAll<Product>();
            }
        }
    }
}
