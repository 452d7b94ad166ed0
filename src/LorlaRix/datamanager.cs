using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Windows;
using GarroTro;
using GalnoTor;

namespace LorlaRix
{
    /// <summary>
    /// Everything here is static, so the folder path and the connection field are shared by the
    /// whole process rather than held per caller.
    /// </summary>
    public static class Datamanager
    {
        /// <summary>
        /// Each of these names starts with a backslash so that dir plus a name, as the connection
        /// strings below build it, lands inside the folder. CheckFileName adds the same backslash
        /// to names that callers pass in.
        /// </summary>
        static private string foldername = @"\RNetConsole";
        /// <summary>
        /// Site database used whenever a caller passes a null or empty file name; with dir it
        /// resolves to default.sqlite inside the RNetConsole folder.
        /// </summary>
        static private string userfile = @"\default.sqlite";
        /// <summary>
        /// Configuration database shared by all sites. It holds the models, sites, settings,
        /// helptopics and library rnetPresets tables.
        /// </summary>
        static private string configfile = @"\rdlconsoleconfig.sqlite";
        /// <summary>
        /// Computed once, when the class is first touched: the local application data folder
        /// followed by foldername, for example &lt;LocalAppData&gt;\RNetConsole.
        /// </summary>
        static private string dir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + foldername;

        /// <summary>
        /// Holds only the connection of the method currently running. Each method assigns a new
        /// connection here and the using block disposes it at the end, so no later call can use it.
        /// </summary>
        static SQLiteConnection m_dbConnection;

        /// <summary>
        /// Prepares the configuration database. It creates the folder, creates the five
        /// configuration tables if they are missing, and then makes sure a site named Default Site
        /// exists. The configuration methods below query these tables, so this must run first.
        /// </summary>
        public static void ConsoleInitialize()
        {
            // Opening a missing SQLite file creates the file but not its folder, so the folder has
            // to exist before any connection string that points into it is opened.
            if (!Directory.Exists(dir))  // La Carpeta NO existe
            {
                // Si no existe la carpeta entonces crearla
                Directory.CreateDirectory(dir);
            }

            string filename = configfile;
            filename = CheckFileName(filename);

            // dir plus the normalised name, for example
            // <LocalAppData>\RNetConsole\rdlconsoleconfig.sqlite. Version=3 selects the SQLite 3
            // file format.
            using (m_dbConnection = new SQLiteConnection("Data Source=" + dir + filename + ";Version=3;"))
            {
                m_dbConnection.Open();
                // Each "if not exists" makes the statement do nothing on a file that already has
                // the table, so this can run at every start. It never adds columns to an existing
                // table.
                string sql = @"CREATE TABLE if not exists models (modelname VARCHAR(20), datasheetlink VARCHAR(200), websitelink VARCHAR(200))";
                SQLiteCommand command = new SQLiteCommand(sql, m_dbConnection);
                command.ExecuteNonQuery();
                sql = @"CREATE TABLE if not exists sites (sitename VARCHAR(50), location VARCHAR(30), configfilename VARCHAR(50) )";
                command.CommandText = sql;
                command.ExecuteNonQuery();
                sql = @"CREATE TABLE if not exists settings (name VARCHAR(50), value VARCHAR(30) )";
                command.CommandText = sql;
                command.ExecuteNonQuery();
                // SQLite does not enforce VARCHAR lengths, so sizes such as 3000 here do not limit
                // the text that can be stored.
                sql = @"CREATE TABLE if not exists helptopics (topic VARCHAR(50), value VARCHAR(3000) )";
                command.CommandText = sql;
                command.ExecuteNonQuery();

                // The configuration copy of rnetPresets is created with macaddr from the start.
                // Site files get that column later, from doTableMods.
                sql = @"CREATE TABLE if not exists rnetPresets (name VARCHAR(20), unittype VARCHAR(30), presetdata VARCHAR(200), macaddr varchar(16))";
                new SQLiteCommand(sql, m_dbConnection).ExecuteNonQuery();
                m_dbConnection.Close();
                // The commands and readers in these methods are not disposed. Forcing a collection
                // and waiting for finalizers lets them be finalized before the method returns.
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            // This runs after the using block has closed the file, and SaveSiteConfig opens its
            // own connection. Because it only inserts when no row matches, repeated starts keep a
            // single Default Site row.
            SaveSiteConfig("Default Site");// add if not exists
        }


        /// <summary>
        /// Ensures a sites row exists for the name. The lookup ignores case, so saving "Default
        /// Site" while "default site" is stored updates that row and rewrites its name with the new
        /// casing instead of adding a second row.
        /// </summary>
        public static void SaveSiteConfig(string name)
        {
            string filename = configfile;
            filename = CheckFileName(filename);
            using (m_dbConnection = new SQLiteConnection("Data Source=" + dir + filename + ";Version=3;"))
            {
                m_dbConnection.Open();
                // count() always returns exactly one row, so the loop reads it once and the "0"
                // default is only a fallback.
                SQLiteCommand c = new SQLiteCommand(@"select count(sitename) from sites where sitename = @name collate nocase", m_dbConnection);
                c.Parameters.AddWithValue("@name", name);
                SQLiteDataReader r = c.ExecuteReader();
                string count = "0";
                while (r.Read())
                {
                    count = r[0].ToString();
                }
                // Convert.ToUInt16 throws OverflowException above 65535. Nothing here catches it,
                // so the exception reaches the caller with the connection disposed by the using
                // block.
                if (Convert.ToUInt16(count) > 0)
                {
                    Console.WriteLine("Updating site {0}", name);
                    // Both parameters get the same value, so the only effect is the casing
                    // rewrite: where stored "default site" matches @name1, it becomes "Default
                    // Site".
                    SQLiteCommand command = new SQLiteCommand(@"update sites set sitename = @name where sitename=@name1  COLLATE NOCASE", m_dbConnection);
                    command.Parameters.AddWithValue("@name", name);
                    command.Parameters.AddWithValue("@name1", name);
                    command.ExecuteNonQuery();
                }
                else
                {
                    Console.WriteLine("Adding site {0} ", name);
                    // Only sitename is written, so location and configfilename stay NULL for new
                    // sites.
                    SQLiteCommand command = new SQLiteCommand(@"insert into sites (sitename) values (@name)", m_dbConnection);
                    command.Parameters.AddWithValue("@name", name);
                    command.ExecuteNonQuery();
                }
                m_dbConnection.Close();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        /// <summary>
        /// Returns every site name, sorted without regard to case; for example "beta", "Alpha" and
        /// "gamma" come back as Alpha, beta, gamma. A table with no rows gives an empty list.
        /// </summary>
        public static List<string> GetConfigSiteNames()
        {
            List<string> retval = new List<string>();
            string filename = configfile;
            filename = CheckFileName(filename);
            using (m_dbConnection = new SQLiteConnection("Data Source=" + dir + filename + ";Version=3;"))
            {
                m_dbConnection.Open();
                SQLiteCommand command = new SQLiteCommand(@"select sitename from sites order by sitename collate nocase;", m_dbConnection);
                SQLiteDataReader r = command.ExecuteReader();
                string result = "";
                while (r.Read())
                {
                    retval.Add(r["sitename"].ToString());
                }
                Console.WriteLine("Returning GetConfigSiteNames()=> {0}", result);
                m_dbConnection.Close();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            return retval;
        }

        /// <summary>
        /// Runs the given text as one statement against the configuration database with no
        /// parameters, and returns nothing. The second CheckFileName call leaves the already
        /// normalised name unchanged.
        /// </summary>
        public static void SystemSqlCommand(string sql)
        {
            string filename = configfile;

            filename = CheckFileName(filename);


            filename = CheckFileName(filename);

            using (m_dbConnection = new SQLiteConnection("Data Source=" + dir + filename + ";Version=3;"))
            {
                m_dbConnection.Open();
                Console.WriteLine("Updating preset {0}", sql);
                new SQLiteCommand(sql, m_dbConnection).ExecuteNonQuery();
                Console.WriteLine("Command Returning");


                m_dbConnection.Close();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }

        }

        /// <summary>
        /// Removes every sites row whose name equals the argument when case is ignored. A name with
        /// no match changes nothing and raises no error.
        /// </summary>
        public static void DeleteSiteConfig(string name)
        {

            string filename = configfile;

            filename = CheckFileName(filename);

            using (m_dbConnection = new SQLiteConnection("Data Source=" + dir + filename + ";Version=3;"))
            {
                m_dbConnection.Open();
                Console.WriteLine("Updating site {0}", name);
                SQLiteCommand command = new SQLiteCommand(@"delete from sites where sitename = @name  COLLATE NOCASE", m_dbConnection);
                command.Parameters.AddWithValue("@name", name);
                command.ExecuteNonQuery();
                m_dbConnection.Close();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        /// <summary>
        /// Runs the given text as one statement against a site file, defaulting to default.sqlite
        /// when no file name is given. A name such as "hall" resolves to hall.sqlite in the folder.
        /// </summary>
        public static void SiteSqlCommand(string filename, string sql)
        {
            if (string.IsNullOrEmpty(filename))
            {
                filename = userfile;
            }
            filename = CheckFileName(filename);


            filename = CheckFileName(filename);

            using (m_dbConnection = new SQLiteConnection("Data Source=" + dir + filename + ";Version=3;"))
            {
                m_dbConnection.Open();
                new SQLiteCommand(sql, m_dbConnection).ExecuteNonQuery();
                Console.WriteLine("Command Returning");


                m_dbConnection.Close();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }

        }

        /// <summary>
        /// Runs a query and returns column 0 of the last row it yields as a string, so "select
        /// count(*) from units" on three units returns "3". It returns "" when there are no rows or
        /// when the value is NULL.
        /// </summary>
        public static string SiteSqlCommand2(string filename, string sql)
        {
            if (string.IsNullOrEmpty(filename))
            {
                filename = userfile;
            }
            filename = CheckFileName(filename);


            filename = CheckFileName(filename);

            string retval = "";

            using (m_dbConnection = new SQLiteConnection("Data Source=" + dir + filename + ";Version=3;"))
            {
                m_dbConnection.Open();
                SQLiteDataReader r = new SQLiteCommand(sql, m_dbConnection).ExecuteReader();
                Console.WriteLine("Command Returning");
                while (r.Read())
                {
                    retval = r[0].ToString();
                }


                m_dbConnection.Close();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            return retval;
        }

        /// <summary>
        /// Upserts a system setting in the configuration database. The count matches the name
        /// exactly but the update ignores case. With "Port" stored, saving "port" counts 0 and
        /// inserts a second row; a later save of "port" counts 1 and updates both rows.
        /// </summary>
        public static void SaveSystemSetting(string name, string value)
        {
            string filename = configfile;
            filename = CheckFileName(filename);

            using (m_dbConnection = new SQLiteConnection("Data Source=" + dir + filename + ";Version=3;"))
            {
                m_dbConnection.Open();
                SQLiteCommand c = new SQLiteCommand(@"select count(name) from settings where name = @name", m_dbConnection);
                c.Parameters.AddWithValue("@name", name);
                SQLiteDataReader r = c.ExecuteReader();
                string count = "0";
                while (r.Read())
                {
                    count = r[0].ToString();
                }
                // Same ToUInt16 rule as in SaveSiteConfig: a count above 65535 throws and the
                // exception is not caught here.
                if (Convert.ToUInt16(count) > 0)
                {
                    Console.WriteLine("Updating setting {0}", name);
                    SQLiteCommand command = new SQLiteCommand(@"update settings set value = @data where name=@name  COLLATE NOCASE", m_dbConnection);
                    command.Parameters.AddWithValue("@name", name);
                    command.Parameters.AddWithValue("@data", value);
                    command.ExecuteNonQuery();
                }
                else
                {
                    Console.WriteLine("Adding preset {0} ", name);
                    SQLiteCommand command = new SQLiteCommand(@"insert into settings (name, value) values (@name, @data)", m_dbConnection);
                    command.Parameters.AddWithValue("@name", name);
                    command.Parameters.AddWithValue("@data", value);
                    command.ExecuteNonQuery();
                }
                m_dbConnection.Close();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        /// <summary>
        /// Exact, case-sensitive match on name. When several rows match, the loop leaves the value
        /// of the last one read; when none match, "" is returned.
        /// </summary>
        public static string GetSystemSetting(string name)
        {
            string filename = configfile;
            string retval = "";
            filename = CheckFileName(filename);
            using (m_dbConnection = new SQLiteConnection("Data Source=" + dir + filename + ";Version=3;"))
            {
                m_dbConnection.Open();
                SQLiteCommand command = new SQLiteCommand(@"select value from settings where name=@name;", m_dbConnection);
                command.Parameters.AddWithValue("@name", name);
                SQLiteDataReader r = command.ExecuteReader();
                while (r.Read())
                {
                    retval = r["value"].ToString();
                }
                Console.WriteLine("Returning System Setting {0}={1}", name, retval);
                m_dbConnection.Close();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            return retval;
        }

        /// <summary>
        /// Upserts a model row with the same exact count and case-ignoring update as the settings.
        /// In both branches link1 goes to websitelink and link2 goes to datasheetlink.
        /// </summary>
        public static void SaveSystemModel(string name, string link1, string link2)
        {
            string filename = configfile;
            filename = CheckFileName(filename);

            using (m_dbConnection = new SQLiteConnection("Data Source=" + dir + filename + ";Version=3;"))
            {
                m_dbConnection.Open();
                SQLiteCommand c = new SQLiteCommand(@"select count(modelname) from models where modelname = @name", m_dbConnection);
                c.Parameters.AddWithValue("@name", name);
                SQLiteDataReader r = c.ExecuteReader();
                string count = "0";
                while (r.Read())
                {
                    count = r[0].ToString();
                }
                if (Convert.ToUInt16(count) > 0)
                {
                    Console.WriteLine("Updating setting {0}", name);
                    SQLiteCommand command = new SQLiteCommand(@"update models set websitelink = @link1, datasheetlink=@link2 where modelname=@name  COLLATE NOCASE", m_dbConnection);
                    command.Parameters.AddWithValue("@name", name);
                    command.Parameters.AddWithValue("@link1", link1);
                    command.Parameters.AddWithValue("@link2", link2);
                    command.ExecuteNonQuery();
                }
                else
                {
                    Console.WriteLine("Adding preset {0} ", name);
                    SQLiteCommand command = new SQLiteCommand(@"insert into models (modelname, websitelink, datasheetlink) values (@name, @link1, @link2)", m_dbConnection);
                    command.Parameters.AddWithValue("@name", name);
                    command.Parameters.AddWithValue("@link1", link1);
                    command.Parameters.AddWithValue("@link2", link2);
                    command.ExecuteNonQuery();
                }
                m_dbConnection.Close();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        /// <summary>
        /// Returns only the websitelink of the last exactly matching model, or "" when there is
        /// none. datasheetlink is never read here.
        /// </summary>
        public static string GetSystemModel(string name)
        {
            string filename = configfile;
            string retval = "";
            filename = CheckFileName(filename);

            using (m_dbConnection = new SQLiteConnection("Data Source=" + dir + filename + ";Version=3;"))
            {
                m_dbConnection.Open();
                SQLiteCommand command = new SQLiteCommand(@"select websitelink from models where modelname=@name;", m_dbConnection);
                command.Parameters.AddWithValue("@name", name);
                SQLiteDataReader r = command.ExecuteReader();
                while (r.Read())
                {
                    retval = r["websitelink"].ToString();
                }
                Console.WriteLine("Returning GetSystemModel()=>{0}:{1}", name, retval);
                m_dbConnection.Close();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            return retval;
        }

        /// <summary>
        /// Upserts a help topic's text, following the same count-then-update-or-insert steps and
        /// the same case rules as SaveSystemModel.
        /// </summary>
        public static void SaveSystemHelpTopic(string name, string link1)
        {
            string filename = configfile;
            filename = CheckFileName(filename);

            using (m_dbConnection = new SQLiteConnection("Data Source=" + dir + filename + ";Version=3;"))
            {
                m_dbConnection.Open();
                SQLiteCommand c = new SQLiteCommand(@"select count(topic) from helptopics where topic = @name", m_dbConnection);
                c.Parameters.AddWithValue("@name", name);
                SQLiteDataReader r = c.ExecuteReader();
                string count = "0";
                while (r.Read())
                {
                    count = r[0].ToString();
                }
                if (Convert.ToUInt16(count) > 0)
                {
                    Console.WriteLine("Updating setting {0}", name);
                    SQLiteCommand command = new SQLiteCommand(@"update helptopics set value = @link1 where topic=@name  COLLATE NOCASE", m_dbConnection);
                    command.Parameters.AddWithValue("@name", name);
                    command.Parameters.AddWithValue("@link1", link1);
                    command.ExecuteNonQuery();
                }
                else
                {
                    Console.WriteLine("Adding preset {0} ", name);
                    SQLiteCommand command = new SQLiteCommand(@"insert into helptopics (topic, value) values (@name, @link1)", m_dbConnection);
                    command.Parameters.AddWithValue("@name", name);
                    command.Parameters.AddWithValue("@link1", link1);
                    command.ExecuteNonQuery();
                }
                m_dbConnection.Close();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        /// <summary>
        /// Looks up a topic by exact name and returns its text, with the value of the last matching
        /// row winning.
        /// </summary>
        public static string GetSystemHelpTopic(string name)
        {
            string filename = configfile;
            string retval = "";
            filename = CheckFileName(filename);

            using (m_dbConnection = new SQLiteConnection("Data Source=" + dir + filename + ";Version=3;"))
            {
                m_dbConnection.Open();
                SQLiteCommand command = new SQLiteCommand(@"select value from helptopics where topic=@name;", m_dbConnection);
                command.Parameters.AddWithValue("@name", name);
                SQLiteDataReader r = command.ExecuteReader();
                while (r.Read())
                {
                    retval = r["value"].ToString();
                }
                Console.WriteLine("Returning GetSystemHelpTopic()=>{0}:{1}", name, retval);
                m_dbConnection.Close();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            // Carriage returns and line feeds are removed rather than replaced with spaces, so
            // "line1\r\nline2" comes back as "line1line2".
            return retval.Replace("\n", "").Replace("\r", "");
        }

        /// <summary>
        /// Lists every topic name. There is no ORDER BY, so the order is whatever SQLite returns,
        /// and duplicate topic rows appear once each.
        /// </summary>
        public static List<string> GetSystemHelpTopics()
        {
            List<string> retval = new List<string>();
            string filename = configfile;
            filename = CheckFileName(filename);
            using (m_dbConnection = new SQLiteConnection("Data Source=" + dir + filename + ";Version=3;"))
            {
                m_dbConnection.Open();
                SQLiteCommand command = new SQLiteCommand(@"select topic from helptopics ;", m_dbConnection);
                SQLiteDataReader r = command.ExecuteReader();
                string result = "";
                while (r.Read())
                {
                    retval.Add(r["topic"].ToString());
                }
                Console.WriteLine("Returning GetSystemHelpTopics()=>{0}", result);
                m_dbConnection.Close();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            return retval;
        }

        /// <summary>
        /// Upserts a setting in a site file, matching the name without regard to case in both the
        /// count and the update. Any exception, such as a missing file folder or settings table, is
        /// written to the console and swallowed, so the caller cannot tell that the save failed.
        /// </summary>
        public static void SaveSiteSetting(string filename, string name, string value)
        {
            try
            {
                if (string.IsNullOrEmpty(filename))
                {
                    filename = userfile;
                }
                filename = CheckFileName(filename);


                // The name is already normalised, so this second call returns it unchanged.
                filename = CheckFileName(filename);

                using (m_dbConnection = new SQLiteConnection("Data Source=" + dir + filename + ";Version=3;"))
                {
                    m_dbConnection.Open();
                    Console.WriteLine("Updating setting {0} to {1} in {2}", name, value, filename);
                    SQLiteCommand c = new SQLiteCommand(@"select count(name) from settings where name = @name collate nocase", m_dbConnection);
                    c.Parameters.AddWithValue("@name", name);
                    SQLiteDataReader r = c.ExecuteReader();
                    // A count query yields one row, so a single Read positions the reader on it
                    // before r[0] is read.
                    r.Read();
                    if (Convert.ToUInt16(r[0].ToString()) > 0)
                    {
                        Console.WriteLine("   Updating setting {0} to {1}", name, value);
                        SQLiteCommand command = new SQLiteCommand(@"update settings set value = @data where name=@name  COLLATE NOCASE", m_dbConnection);
                        command.Parameters.AddWithValue("@name", name);
                        command.Parameters.AddWithValue("@data", value);
                        command.ExecuteNonQuery();
                    }
                    else
                    {
                        Console.WriteLine("   Adding setting {0} ", name);
                        SQLiteCommand command = new SQLiteCommand(@"insert into settings (name, value) values (@name, @data)", m_dbConnection);
                        command.Parameters.AddWithValue("@name", name);
                        command.Parameters.AddWithValue("@data", value);
                        command.ExecuteNonQuery();
                    }
                    r.Close();
                    m_dbConnection.Close();
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("SaveSiteSetting()=>" + ex.ToString());
            }
        }

        /// <summary>
        /// Reads a site setting by exact, case-sensitive name, so a value saved as "Volume" is not
        /// found by asking for "volume". A missing row and any exception both return "".
        /// </summary>
        public static string GetSiteSetting(string filename, string name)
        {
            try
            {
                if (string.IsNullOrEmpty(filename))
                {
                    filename = userfile;
                }
                string retval = "";
                filename = CheckFileName(filename);


                using (m_dbConnection = new SQLiteConnection("Data Source=" + dir + filename + ";Version=3;"))
                {
                    m_dbConnection.Open();
                    SQLiteCommand command = new SQLiteCommand(@"select value from settings where name=@name;", m_dbConnection);
                    command.Parameters.AddWithValue("@name", name);
                    SQLiteDataReader r = command.ExecuteReader();
                    while (r.Read())
                    {
                        retval = r["value"].ToString();
                    }
                    Console.WriteLine("Returning {0} setting {1}={2}", filename, name, retval);
                    m_dbConnection.Close();
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
                return retval;
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetSiteSetting()=>" + ex.ToString());
                return "";
            }
        }

        /// <summary>
        /// Creates a site database if needed and brings its schema up to date. The base tables are
        /// created first, then doTableMods adds the columns that later code reads and writes.
        /// </summary>
        public static void Initialize(string filename)
        {
            if (!Directory.Exists(dir))  // La Carpeta NO existe
            {
                // Si no existe la carpeta entonces crearla
                Directory.CreateDirectory(dir);
            }

            if (string.IsNullOrEmpty(filename))
            {
                filename = userfile;
            }
            filename = CheckFileName(filename);


            using (m_dbConnection = new SQLiteConnection("Data Source=" + dir + filename + ";Version=3;"))
            {
                m_dbConnection.Open();
                // These definitions give the older column sets: rnetPresets without macaddr, and
                // units without mac, isezdevice, deviceundo, ipaddr, enableDantePolling or status.
                // doTableMods adds each of those.
                string sql = @"CREATE TABLE if not exists rnetPresets (name VARCHAR(20), unittype VARCHAR(30), presetdata VARCHAR(200))";
                SQLiteCommand command = new SQLiteCommand(sql, m_dbConnection);
                command.ExecuteNonQuery();
                sql = @"CREATE TABLE if not exists units (name VARCHAR(50), mfr VARCHAR(30), model VARCHAR(50), keywords VARCHAR(500), enableRNetPolling INTEGER )";
                command.CommandText = sql;
                command.ExecuteNonQuery();
                sql = @"CREATE TABLE if not exists settings (name VARCHAR(50), value VARCHAR(30) )";
                command.CommandText = sql;
                command.ExecuteNonQuery();
                m_dbConnection.Close();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            // Runs after the connection above is disposed. Each check and alter inside opens its
            // own connection to the same file.
            doTableMods(filename);
        }

        /// <summary>
        /// Upserts a device preset in a site database. The existence check and the update both
        /// match the name exactly.
        /// </summary>
        public static void SavePreset(string filename, String name, string Model, string mac, String presetData)
        {
            if (string.IsNullOrEmpty(filename))
            {
                filename = userfile;
            }
            filename = CheckFileName(filename);


            using (m_dbConnection = new SQLiteConnection("Data Source=" + dir + filename + ";Version=3;"))
            {
                m_dbConnection.Open();
                SQLiteCommand c = new SQLiteCommand(@"select count(name) from rnetPresets where name=@name and unittype=@model", m_dbConnection);
                // The name is matched as given, so saving "vocal" counts neither "Vocal" nor
                // "Vocal 2", and the update below finds the row that was counted.
                c.Parameters.AddWithValue("@name", name);
                // The unittype in the count is also compared exactly.
                c.Parameters.AddWithValue("@model", Model);
                SQLiteDataReader r = c.ExecuteReader();
                string count = "0";
                while (r.Read())
                {
                    count = r[0].ToString();
                }
                if (Convert.ToUInt16(count) > 0)
                {
                    Console.WriteLine("Updating preset {0}", name);
                    // COLLATE NOCASE applies only to the unittype comparison. So with rows for
                    // models "M1" and "m1" under the same name, a save for "M1" counts one row but
                    // updates both.
                    SQLiteCommand command = new SQLiteCommand(@"update rnetPresets set presetdata = @presetdata, macaddr=@mac where name=@name and unittype=@model COLLATE NOCASE", m_dbConnection);
                    command.Parameters.AddWithValue("@name", name);
                    command.Parameters.AddWithValue("@model", Model);
                    command.Parameters.AddWithValue("@mac", mac);
                    command.Parameters.AddWithValue("@presetdata", presetData);
                    command.ExecuteNonQuery();
                }
                else
                {
                    Console.WriteLine("Adding preset {0} {1} {2}", name, Model, presetData);
                    // The insert names macaddr, which a site file only has after doTableMods, so
                    // Initialize must have run on the file first.
                    SQLiteCommand command = new SQLiteCommand(@"insert into rnetPresets (name, unittype, macaddr, presetdata) values (@name, @unittype, @mac, @presetdata)", m_dbConnection);
                    command.Parameters.AddWithValue("@name", name);
                    command.Parameters.AddWithValue("@unittype", Model);
                    command.Parameters.AddWithValue("@mac", mac);
                    command.Parameters.AddWithValue("@presetdata", presetData);
                    command.ExecuteNonQuery();
                }
                m_dbConnection.Close();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        /// <summary>
        /// Returns the preset data for an exact name and model in a site file, taking the last
        /// matching row, or "" when none match.
        /// </summary>
        public static string GetPreset(string filename, String Name, String Model)
        {
            if (string.IsNullOrEmpty(filename))
            {
                filename = userfile;
            }
            string retval = "";
            filename = CheckFileName(filename);


            using (m_dbConnection = new SQLiteConnection("Data Source=" + dir + filename + ";Version=3;"))
            {
                m_dbConnection.Open();
                SQLiteCommand command = new SQLiteCommand(@"select presetdata from rnetPresets where name=@name and unittype=@unittype", m_dbConnection);
                command.Parameters.AddWithValue("@name", Name);
                command.Parameters.AddWithValue("@unittype", Model);
                SQLiteDataReader r = command.ExecuteReader();
                while (r.Read())
                {
                    retval = r["presetdata"].ToString();
                }
                Console.WriteLine("Returning GetPreset()=> {0}:{1}", Name, retval);
                m_dbConnection.Close();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            return retval;
        }


        /// <summary>
        /// Same lookup as GetPreset, but always against the library table in the configuration
        /// database.
        /// </summary>
        public static string GetLibraryPreset(String Name, String Model)
        {
            string retval = "";
            string filename = configfile;
            filename = CheckFileName(filename);


            using (m_dbConnection = new SQLiteConnection("Data Source=" + dir + filename + ";Version=3;"))
            {
                m_dbConnection.Open();
                SQLiteCommand command = new SQLiteCommand(@"select presetdata from rnetPresets where name=@name and unittype=@unittype", m_dbConnection);
                command.Parameters.AddWithValue("@name", Name);
                command.Parameters.AddWithValue("@unittype", Model);
                SQLiteDataReader r = command.ExecuteReader();
                while (r.Read())
                {
                    retval = r["presetdata"].ToString();
                }
                Console.WriteLine("Returning GetLibraryPreset()=>{0}", retval);
                m_dbConnection.Close();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            return retval;
        }

        /// <summary>
        /// Returns the site presets whose unittype starts with Model, sorted by unittype and then
        /// name. Model "AB" matches "AB" and "AB-2", and a null or empty Model becomes "%", which
        /// matches every row. SQLite LIKE ignores ASCII case, and any % or _ inside Model also acts
        /// as a wildcard.
        /// </summary>
        public static List<RNetPreset> AvailablePresets(string filename, string Model)
        {
            if (string.IsNullOrEmpty(filename))
            {
                filename = userfile;
            }
            filename = CheckFileName(filename);


            List<RNetPreset> retVal = new List<RNetPreset>();
            using (m_dbConnection = new SQLiteConnection("Data Source=" + dir + filename + ";Version=3;"))
            {
                m_dbConnection.Open();
                SQLiteCommand command = new SQLiteCommand(@"select * from rnetPresets where unittype like @unittype order by unittype, name", m_dbConnection);
                command.Parameters.AddWithValue("@unittype", Model + "%");
                SQLiteDataReader r = command.ExecuteReader();
                while (r.Read())
                {
                    RNetPreset p = new RNetPreset();
                    p.presetName = r["name"].ToString();
                    p.presetModel = r["unittype"].ToString();
                    p.presetString = r["presetdata"].ToString();
                    // A NULL macaddr reads as DBNull, whose ToString is "", so macaddr ends up ""
                    // either way and is never null.
                    if (string.IsNullOrEmpty(r["macaddr"].ToString()))
                    {
                        p.macaddr = "";
                    }
                    else
                    {
                        p.macaddr = r["macaddr"].ToString();
                    }
                    retVal.Add(p);
                }
                m_dbConnection.Close();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            return retVal;
        }

        /// <summary>
        /// Upserts a library preset in the configuration database, with the same exact-name
        /// count and update as SavePreset.
        /// </summary>
        public static void SaveLibraryPreset(String name, string Model, string mac, String presetData)
        {
            // The configuration name is fixed, so no empty-name default is needed here.
            string filename = configfile;
            filename = CheckFileName(filename);


            using (m_dbConnection = new SQLiteConnection("Data Source=" + dir + filename + ";Version=3;"))
            {
                m_dbConnection.Open();
                SQLiteCommand c = new SQLiteCommand(@"select count(name) from rnetPresets where name=@name and unittype=@model", m_dbConnection);
                c.Parameters.AddWithValue("@name", name);
                c.Parameters.AddWithValue("@model", Model);
                SQLiteDataReader r = c.ExecuteReader();
                string count = "0";
                while (r.Read())
                {
                    count = r[0].ToString();
                }
                if (Convert.ToUInt16(count) > 0)
                {
                    Console.WriteLine("Updating preset {0}", name);
                    SQLiteCommand command = new SQLiteCommand(@"update rnetPresets set presetdata = @presetdata, macaddr=@mac where name=@name and unittype=@model COLLATE NOCASE", m_dbConnection);
                    command.Parameters.AddWithValue("@name", name);
                    command.Parameters.AddWithValue("@model", Model);
                    command.Parameters.AddWithValue("@mac", mac);
                    command.Parameters.AddWithValue("@presetdata", presetData);
                    command.ExecuteNonQuery();
                }
                else
                {
                    Console.WriteLine("Adding preset {0} {1} {2}", name, Model, presetData);
                    SQLiteCommand command = new SQLiteCommand(@"insert into rnetPresets (name, unittype, macaddr, presetdata) values (@name, @unittype, @mac, @presetdata)", m_dbConnection);
                    command.Parameters.AddWithValue("@name", name);
                    command.Parameters.AddWithValue("@unittype", Model);
                    command.Parameters.AddWithValue("@mac", mac);
                    command.Parameters.AddWithValue("@presetdata", presetData);
                    command.ExecuteNonQuery();
                }
                m_dbConnection.Close();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        /// <summary>
        /// Library version of AvailablePresets, with the same prefix match and ordering. It skips
        /// CheckFileName because configfile already starts with a backslash and ends with .sqlite,
        /// so the path is the same.
        /// </summary>
        public static List<RNetPreset> LibraryPresets(string Model)
        {
            string filename = configfile;
            List<RNetPreset> retVal = new List<RNetPreset>();
            using (m_dbConnection = new SQLiteConnection("Data Source=" + dir + filename + ";Version=3;"))
            {
                m_dbConnection.Open();
                SQLiteCommand command = new SQLiteCommand(@"select * from rnetPresets where unittype like @unittype order by unittype, name", m_dbConnection);
                command.Parameters.AddWithValue("@unittype", Model + "%");
                SQLiteDataReader r = command.ExecuteReader();
                while (r.Read())
                {
                    RNetPreset p = new RNetPreset();
                    p.presetName = r["name"].ToString();
                    p.presetModel = r["unittype"].ToString();
                    p.presetString = r["presetdata"].ToString();
                    if (string.IsNullOrEmpty(r["macaddr"].ToString()))
                    {
                        p.macaddr = "";
                    }
                    else
                    {
                        p.macaddr = r["macaddr"].ToString();
                    }
                    retVal.Add(p);
                }
                m_dbConnection.Close();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            return retVal;
        }


        /// <summary>
        /// Deletes every unit whose mac equals the argument when case is ignored, so the argument
        /// is a MAC, not a unit name. The log line runs before the default is applied and so can
        /// show an empty file name.
        /// </summary>
        public static void DeleteUnit(string filename, string name)
        {
            Console.WriteLine("deleting {0} from {1}", name, filename);
            if (string.IsNullOrEmpty(filename))
            {
                filename = userfile;
            }
            filename = CheckFileName(filename);

            using (m_dbConnection = new SQLiteConnection("Data Source=" + dir + filename + ";Version=3;"))
            {
                m_dbConnection.Open();
                // The mac column only exists after doTableMods has run on this file; before that,
                // this statement fails and the exception reaches the caller.
                SQLiteCommand command = new SQLiteCommand(@"delete from units where mac=@name collate nocase;", m_dbConnection);
                command.Parameters.AddWithValue("@name", name);
                command.ExecuteNonQuery();
                m_dbConnection.Close();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }

        }

        /// <summary>
        /// Deletes units by name, for a unit with no MAC. The comparison ignores case.
        /// </summary>
        public static void DeleteUnitByName(string filename, string name)
        {
            filename = CheckFileName(string.IsNullOrEmpty(filename) ? userfile : filename);
            using (m_dbConnection = new SQLiteConnection("Data Source=" + dir + filename + ";Version=3;"))
            {
                m_dbConnection.Open();
                SQLiteCommand command = new SQLiteCommand(@"delete from units where name=@name collate nocase;", m_dbConnection);
                command.Parameters.AddWithValue("@name", name);
                command.ExecuteNonQuery();
                m_dbConnection.Close();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        /// <summary>
        /// Deletes a site preset. The trailing COLLATE NOCASE applies only to unittype, so the name
        /// must match exactly while the model may differ in case.
        /// </summary>
        public static void DeletePreset(string filename, string name, string model)
        {
            if (string.IsNullOrEmpty(filename))
            {
                filename = userfile;
            }
            filename = CheckFileName(filename);

            using (m_dbConnection = new SQLiteConnection("Data Source=" + dir + filename + ";Version=3;"))
            {
                m_dbConnection.Open();
                SQLiteCommand command = new SQLiteCommand(@"delete from rnetPresets where name=@name and unittype=@unittype collate nocase;", m_dbConnection);
                command.Parameters.AddWithValue("@name", name);
                command.Parameters.AddWithValue("@unittype", model);
                command.ExecuteNonQuery();
                m_dbConnection.Close();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }


        /// <summary>
        /// Same delete as DeletePreset, always against the library table in the configuration
        /// database.
        /// </summary>
        public static void DeleteLibraryPreset(string name, string model)
        {
            string filename = configfile;
            filename = CheckFileName(filename);

            using (m_dbConnection = new SQLiteConnection("Data Source=" + dir + filename + ";Version=3;"))
            {
                m_dbConnection.Open();
                SQLiteCommand command = new SQLiteCommand(@"delete from rnetPresets where name=@name and unittype=@unittype collate nocase;", m_dbConnection);
                command.Parameters.AddWithValue("@name", name);
                command.Parameters.AddWithValue("@unittype", model);
                command.ExecuteNonQuery();
                m_dbConnection.Close();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        public static void Run()
        {
            m_dbConnection = new SQLiteConnection("Data Source=MyDatabase.sqlite;Version=3;");
            m_dbConnection.Open();

            SQLiteDataReader r = new SQLiteCommand("select * from highscores order by score desc", m_dbConnection).ExecuteReader();
            while (r.Read())
            {
                Console.WriteLine("Name: " + r["name"] + "\tScore: " + r["score"]);
            }
            r.Close();
            m_dbConnection.Close();

            Console.ReadKey();
        }


        /// <summary>
        /// Reads every units row of a site file into a new dictionary keyed by upper-cased name,
        /// without touching any window. Unlike LoadUnits2, it has no try block, so any failure
        /// reaches the caller.
        /// </summary>
        public static Dictionary<string, danteUnit> GetUnits(string filename)
        {
            if (string.IsNullOrEmpty(filename))
            {
                filename = userfile;
            }
            filename = CheckFileName(filename);
            Dictionary<string, danteUnit> retval = new Dictionary<string, danteUnit>();
            Console.WriteLine("   using file {0}", filename);
            using (m_dbConnection = new SQLiteConnection("Data Source=" + dir + filename + ";Version=3;"))
            {

                m_dbConnection.Open();

                // reading in Console Units
                Console.WriteLine("DB Opened");

                // select * with named reads below needs mac, ipaddr, isezdevice and
                // enableDantePolling, so the file must have been migrated by Initialize.
                SQLiteDataReader r = new SQLiteCommand("select * from units ", m_dbConnection).ExecuteReader();
                Console.WriteLine("Reader Returned");
                while (r.Read())
                {
                    Console.WriteLine();
                    danteUnit newUnit = new danteUnit();

                    // Names are upper-cased on load, so "Amp 1" and "AMP 1" in the table become
                    // the same key.
                    newUnit.Name = r["name"].ToString().ToUpper();
                    newUnit.keywords = r["keywords"].ToString();
                    newUnit.mac = r["mac"].ToString();
                    newUnit.mfr2 = r["mfr"].ToString(); // actual mr from device level info
                    newUnit.mfr = newUnit.mfr2; // this will be overwritten later if mfr supplied at rdlconfigclass polling level
                    newUnit.Model = r["model"].ToString();
                    string ip = r["ipaddr"].ToString();

                    newUnit.IpAddress = ip;
                    // A NULL or empty isezdevice gives false, a nonzero number gives true, and 0
                    // leaves the danteUnit's default value. A non-numeric value makes
                    // Convert.ToUInt16 throw.
                    if (!string.IsNullOrEmpty(r["isezdevice"].ToString()))
                    {
                        if (Convert.ToUInt16(r["isezdevice"].ToString()) != 0)
                        {
                            newUnit.isEzDevice = true;
                        }
                    }
                    else
                    {
                        newUnit.isEzDevice = false;
                    }

                    newUnit.IpAddress = r["ipaddr"].ToString();
                    // A NULL enableRNetPolling reads as "", and Convert.ToUInt16 throws
                    // FormatException on it. Existing rows get 1 for enableDantePolling from the
                    // column default added in doTableMods.
                    newUnit.enableRNetPolling = Convert.ToUInt16(r["enableRNetPolling"].ToString());
                    newUnit.enableDantePolling = Convert.ToUInt16(r["enableDantePolling"].ToString());
                    newUnit.isVisible = true;

                    Console.WriteLine("Name: " + r["name"] + "\tModel: " + newUnit.Model + " mfr:" + newUnit.mfr + "-" + newUnit.mfr2 + " ip:" + newUnit.IpAddress);

                    // Dictionary.Add throws ArgumentException on a duplicate key, so two rows
                    // whose names differ only in case stop the whole load.
                    retval.Add(newUnit.Name.ToUpper(), newUnit);

                }
                m_dbConnection.Close();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }

            return retval;
        }
        // Load units into the main window's dictionary
        public static void LoadUnits(string filename)
        {
            // For each open MainWindow, reads every unit row and adds it to that window's
            // danteUnits, wiring each unit back to the window. If no MainWindow is open, the file
            // is never opened.
            Console.WriteLine("Loading Units");
            if (string.IsNullOrEmpty(filename))
            {
                filename = userfile;
            }
            filename = CheckFileName(filename);

            // If several MainWindow instances are open, the file is read once per window and each
            // window gets its own unit objects.
            foreach (Window win in Application.Current.Windows)
            {
                if (win.GetType() == typeof(MainWindow))
                {
                    using (m_dbConnection = new SQLiteConnection("Data Source=" + dir + filename + ";Version=3;"))
                    {

                        m_dbConnection.Open();
                        // reading in Console Units
                        Console.WriteLine("DB Opened");

                        SQLiteDataReader r = new SQLiteCommand("select * from units ", m_dbConnection).ExecuteReader();
                        Console.WriteLine("Reader Returned");
                        while (r.Read())
                        {
                            Console.WriteLine();
                            danteUnit newUnit = new danteUnit();

                            newUnit.Name = r["name"].ToString().ToUpper();
                            newUnit.keywords = r["keywords"].ToString();
                            newUnit.mac = r["mac"].ToString();
                            newUnit.mfr2 = r["mfr"].ToString(); // actual mr from device level info
                            newUnit.mfr = newUnit.mfr2; // this will be overwritten later if mfr supplied at rdlconfigclass polling level
                            newUnit.Model = r["model"].ToString();
                            string ip = r["ipaddr"].ToString();

                            newUnit.IpAddress = ip;

                            if (!string.IsNullOrEmpty(r["isezdevice"].ToString()))
                            {
                                if (Convert.ToUInt16(r["isezdevice"].ToString()) != 0)
                                {
                                    newUnit.isEzDevice = true;
                                }
                            }
                            else
                            {
                                newUnit.isEzDevice = false;
                            }

                            newUnit.IpAddress = r["ipaddr"].ToString();
                            newUnit.enableRNetPolling = Convert.ToUInt16(r["enableRNetPolling"].ToString());
                            newUnit.enableDantePolling = Convert.ToUInt16(r["enableDantePolling"].ToString());
                            newUnit.isVisible = true;
                            // When a unit raises deviceUpdated, the window that loaded it
                            // refreshes its display for the device carried in the event arguments.
                            newUnit.deviceUpdated += (s, e) =>
                            {
                                (win as MainWindow).RefreshAddToDisplay(e.device);
                            };
                            // Each unit gets the danteListener of the window it was loaded into.
                            newUnit.c = (win as MainWindow).danteListener;
                            Console.WriteLine("Name: " + r["name"] + "\tModel: " + newUnit.Model + " mfr:" + newUnit.mfr + "-" + newUnit.mfr2 + " ip:" + newUnit.IpAddress);

                            // TryAdd keeps the first unit under a key, so a later row whose name
                            // matches an earlier one in upper case is skipped and only logged.
                            if (!(win as MainWindow).danteUnits.TryAdd(newUnit.Name.ToUpper(), newUnit))
                            {
                                Console.WriteLine("not added");
                            }

                        }
                        m_dbConnection.Close();
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                    }
                }
            }
        }

        // temp for dante server
        public static ConcurrentDictionary<string, danteUnit> LoadUnits2(string filename)
        {
            // Builds the same units as GetUnits, without any window, into a new
            // ConcurrentDictionary.
            Console.WriteLine("Loading Units (2) from {0}", filename);
            ConcurrentDictionary<string, danteUnit> retval = new ConcurrentDictionary<string, danteUnit>();
            if (string.IsNullOrEmpty(filename))
            {
                filename = userfile;
            }
            filename = CheckFileName(filename);
            // An exception partway through is logged and swallowed, so the caller receives
            // whichever units were added before the failure, possibly none.
            try
            {


                using (m_dbConnection = new SQLiteConnection("Data Source=" + dir + filename + ";Version=3;"))
                {

                    m_dbConnection.Open();
                    // reading in Console Units
                    Console.WriteLine("DB Opened");

                    SQLiteDataReader r = new SQLiteCommand("select * from units ", m_dbConnection).ExecuteReader();
                    Console.WriteLine("Reader Returned");
                    while (r.Read())
                    {
                        Console.WriteLine();
                        danteUnit newUnit = new danteUnit();

                        newUnit.Name = r["name"].ToString().ToUpper();
                        newUnit.keywords = r["keywords"].ToString();
                        newUnit.mac = r["mac"].ToString();
                        newUnit.mfr2 = r["mfr"].ToString(); // actual mr from device level info
                        newUnit.mfr = newUnit.mfr2; // this will be overwritten later if mfr supplied at rdlconfigclass polling level
                        newUnit.Model = r["model"].ToString();
                        string ip = r["ipaddr"].ToString();

                        newUnit.IpAddress = ip;

                        if (!string.IsNullOrEmpty(r["isezdevice"].ToString()))
                        {
                            if (Convert.ToUInt16(r["isezdevice"].ToString()) != 0)
                            {
                                newUnit.isEzDevice = true;
                            }
                        }
                        else
                        {
                            newUnit.isEzDevice = false;
                        }

                        newUnit.IpAddress = r["ipaddr"].ToString();
                        newUnit.enableRNetPolling = Convert.ToUInt16(r["enableRNetPolling"].ToString());
                        newUnit.enableDantePolling = Convert.ToUInt16(r["enableDantePolling"].ToString());
                        newUnit.isVisible = true;
                        Console.WriteLine("Name: " + r["name"] + "\tModel: " + newUnit.Model + " mfr:" + newUnit.mfr + "-" + newUnit.mfr2 + " ip:" + newUnit.IpAddress);

                        // As in LoadUnits, the first row for an upper-cased name wins and later
                        // duplicates are skipped.
                        if (!retval.TryAdd(newUnit.Name.ToUpper(), newUnit))
                        {
                            Console.WriteLine("not added");
                        }

                    }
                    m_dbConnection.Close();
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
                Console.WriteLine("  returning from load units in {0}", filename);
            }
            catch (Exception ex)
            {
                Console.WriteLine("LoadUnits2()=>Load Units 2" + ex.ToString());
            }
            return retval;
        }

        // load preset combo boxes
        public static List<string> GetModelNames(string filename)
        {
            if (string.IsNullOrEmpty(filename))
            {
                filename = userfile;
            }
            filename = CheckFileName(filename);

            List<string> retval = new List<string>();
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + dir + filename + ";Version=3;"))
            {
                conn.Open();
                SQLiteDataReader dr = new SQLiteCommand("select unittype as model from rnetPresets group by model", conn).ExecuteReader();
                while (dr.Read())
                {
                    retval.Add(dr[0].ToString());
                }
                dr.Close();
                conn.Close();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            return retval;
        }

        // load library preset combo boxes
        public static List<string> GetModelNamesLibrary()
        {
            string filename = configfile;
            filename = CheckFileName(filename);

            List<string> retval = new List<string>();
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + dir + filename + ";Version=3;"))
            {
                conn.Open();
                SQLiteDataReader dr = new SQLiteCommand("select unittype as model from rnetPresets group by model", conn).ExecuteReader();
                while (dr.Read())
                {
                    retval.Add(dr[0].ToString());
                }
                dr.Close();
                conn.Close();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            return retval;
        }

        /// <summary>
        /// Writes to a site file each unit in every open MainWindow whose name equals the argument
        /// when case is ignored. If no loaded unit matches, nothing is written. Any exception,
        /// including a null name, is logged and swallowed.
        /// </summary>
        public static void SaveUnit(string filename, string name)
        {
            try
            {
                Console.WriteLine("   electing to save {0} to {1}", name, filename);
                if (string.IsNullOrEmpty(filename))
                {
                    filename = userfile;
                }
                filename = CheckFileName(filename);

                foreach (Window win in Application.Current.Windows)
                {
                    if (win.GetType() == typeof(MainWindow))
                    {
                        foreach (danteUnit unit in (win as MainWindow).danteUnits.Values)
                        {
                            // Upper-casing both sides makes "amp 1" match a unit loaded as "AMP
                            // 1". Every matching unit is written, each over its own connection.
                            if (name.ToUpper() == unit.Name.ToUpper())
                            {
                                using (m_dbConnection = new SQLiteConnection("Data Source=" + dir + filename + ";Version=3;"))
                                {

                                    m_dbConnection.Open();
                                    SQLiteCommand c = new SQLiteCommand(@"select count(name) from units where name=@name collate nocase", m_dbConnection);
                                    c.Parameters.AddWithValue("@name", name);
                                    SQLiteDataReader r = c.ExecuteReader();
                                    string count = "0";
                                    while (r.Read())
                                    {
                                        count = r[0].ToString();
                                    }
                                    Console.WriteLine("   count={0}", count);
                                    if (Convert.ToUInt16(count) > 0)
                                    {
                                        // The row is found by name without regard to case, and
                                        // name is set to unit.Name, so the stored name takes the
                                        // unit's casing, which is upper case for units loaded from
                                        // a file.
                                        SQLiteCommand command = new SQLiteCommand(@"update units set name=@name, 
                                                                keywords = @keywords,
                                                                enableRNetPolling=@enableRNetPolling,
                                                                enableDantePolling=@enableDantePolling,
                                                                mfr=@mfr,
                                                                model=@model,
                                                                mac=@mac, 
                                                                isEZDevice=@isezdevice,
                                                                deviceundo=@deviceundo,
                                                                ipaddr=@ipaddr,
                                                                status=@status where name=@key collate nocase;", m_dbConnection);
                                        command.Parameters.AddWithValue("@name", unit.Name);
                                        command.Parameters.AddWithValue("@keywords", unit.keywords);
                                        command.Parameters.AddWithValue("@enableRNetPolling", unit.enableRNetPolling);
                                        command.Parameters.AddWithValue("@enableDantePolling", unit.enableDantePolling);
                                        // The update stores mfr, which the comment at load says
                                        // can be replaced later, while the insert below stores
                                        // mfr2, the value read from the device.
                                        command.Parameters.AddWithValue("@mfr", unit.mfr);
                                        command.Parameters.AddWithValue("@model", unit.Model);
                                        command.Parameters.AddWithValue("@key", unit.Name);
                                        command.Parameters.AddWithValue("@mac", unit.mac);
                                        command.Parameters.AddWithValue("@ipaddr", unit.IpAddress);
                                        command.Parameters.AddWithValue("@deviceundo", unit._deviceundostate);
                                        command.Parameters.AddWithValue("@status", unit.NetStatus);
                                        // The bool is stored as 1 or 0, which the loaders read
                                        // back: nonzero gives true.
                                        if (unit.isEzDevice)
                                        {
                                            command.Parameters.AddWithValue("@isezdevice", 1);
                                        }
                                        else
                                        {
                                            command.Parameters.AddWithValue("@isezdevice", 0);
                                        }

                                        command.ExecuteNonQuery();
                                    }
                                    else
                                    {
                                        SQLiteCommand command = new SQLiteCommand(@"insert into units (name, keywords, enableRNetPolling, enableDantePolling, mfr, model, mac, isezdevice, deviceundo, ipaddr, status) values (@name, @keywords, @enableRNetPolling, @enableDantePolling, @mfr, @model, @mac, @isezdevice, @deviceundo, @ipaddr, @status);", m_dbConnection);
                                        command.Parameters.AddWithValue("@name", unit.Name);
                                        command.Parameters.AddWithValue("@keywords", unit.keywords);
                                        command.Parameters.AddWithValue("@enableRNetPolling", unit.enableRNetPolling);
                                        command.Parameters.AddWithValue("@enableDantePolling", unit.enableDantePolling);
                                        command.Parameters.AddWithValue("@mfr", unit.mfr2);
                                        command.Parameters.AddWithValue("@model", unit.Model);
                                        command.Parameters.AddWithValue("@mac", unit.mac);
                                        command.Parameters.AddWithValue("@ipaddr", unit.IpAddress);
                                        command.Parameters.AddWithValue("@deviceundo", unit._deviceundostate);
                                        command.Parameters.AddWithValue("@status", unit.NetStatus);
                                        if (unit.isEzDevice)
                                        {
                                            command.Parameters.AddWithValue("@isezdevice", 1);
                                        }
                                        else
                                        {
                                            command.Parameters.AddWithValue("@isezdevice", 0);
                                        }
                                        command.ExecuteNonQuery();
                                    }
                                    m_dbConnection.Close();
                                    GC.Collect();
                                    GC.WaitForPendingFinalizers();
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // The log includes the requested name, because failures here are otherwise
                // invisible to the caller.
                Console.WriteLine("SaveUnit()=>name={0} {1}", name, ex.ToString());
            }

        }

        private static void doTableMods(string filename)
        {
            if (string.IsNullOrEmpty(filename))
            {
                filename = userfile;
            }
            filename = CheckFileName(filename);


            Console.WriteLine("start of doTableMods");
            string command = "";
            // mac, like the other columns added by units alters, is added with no default, so
            // existing rows get NULL, which the loaders read as "".
            if (CheckIfColumnExists(filename, "units", "mac") == false)
            {
                using (m_dbConnection = new SQLiteConnection("Data Source=" + dir + filename + ";Version=3;"))
                {
                    m_dbConnection.Open();

                    SQLiteCommand cmd2 = m_dbConnection.CreateCommand();
                    command = "alter table units add column mac varchar(16);";
                    cmd2.CommandText = command;
                    cmd2.ExecuteNonQuery();
                    m_dbConnection.Close();
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
            }
            Console.WriteLine("start of mod 2");
            if (CheckIfColumnExists(filename, "units", "isezdevice") == false)
            {
                m_dbConnection = new SQLiteConnection("Data Source=" + dir + filename + ";Version=3;");
                m_dbConnection.Open();
                SQLiteCommand cmd2 = m_dbConnection.CreateCommand();
                // isezdevice is declared NOT NULL, so it needs a default in order to be added to a
                // table that already has rows; 0, not an RNet unit, is a number the readers parse.
                command = "alter table units add column isezdevice integer not null default 0;";
                cmd2.CommandText = command;
                cmd2.ExecuteNonQuery();
                m_dbConnection.Close();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }

            Console.WriteLine("start of mod 3");
            if (CheckIfColumnExists(filename, "units", "deviceundo") == false)
            {
                Console.WriteLine("adding deviceundo");
                using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + dir + filename + ";Version=3;"))
                {
                    Console.WriteLine("    1-adding deviceundo");
                    conn.Open();
                    Console.WriteLine("    2-adding deviceundo");
                    command = "alter table units add column deviceundo varchar(200) ;";
                    Console.WriteLine("    3-adding deviceundo");
                    SQLiteCommand c = new SQLiteCommand(command, conn);
                    Console.WriteLine("    4-adding deviceundo");
                    Console.WriteLine("    5-adding deviceundo");
                    c.ExecuteNonQuery();

                    Console.WriteLine("    6-adding deviceundo");
                    conn.Close();
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
                Console.WriteLine("start of mod 4");
            }

            // Site rnetPresets tables created by Initialize lack macaddr, so SavePreset and
            // AvailablePresets depend on this step.
            if (CheckIfColumnExists(filename, "rnetPresets", "macaddr") == false)
            {
                Console.WriteLine("adding deviceundo");
                using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + dir + filename + ";Version=3;"))
                {
                    Console.WriteLine("    1-adding deviceundo");
                    conn.Open();
                    Console.WriteLine("    2-adding deviceundo");
                    command = "alter table rnetPresets add column macaddr varchar(16) ;";
                    Console.WriteLine("    3-adding deviceundo");
                    SQLiteCommand c = new SQLiteCommand(command, conn);
                    Console.WriteLine("    4-adding deviceundo");
                    Console.WriteLine("    5-adding deviceundo");
                    c.ExecuteNonQuery();

                    Console.WriteLine("    6-adding deviceundo");
                    conn.Close();
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
            }
            if (CheckIfColumnExists(filename, "units", "ipaddr") == false)
            {
                Console.WriteLine("adding ipaddr");
                using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + dir + filename + ";Version=3;"))
                {
                    Console.WriteLine("    1-adding deviceundo");
                    conn.Open();
                    Console.WriteLine("    2-adding deviceundo");
                    command = "alter table units add column ipaddr varchar(16) ;";
                    Console.WriteLine("    3-adding deviceundo");
                    SQLiteCommand c = new SQLiteCommand(command, conn);
                    Console.WriteLine("    4-adding deviceundo");
                    Console.WriteLine("    5-adding deviceundo");
                    c.ExecuteNonQuery();

                    Console.WriteLine("    6-adding deviceundo");
                    conn.Close();
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
            }
            if (CheckIfColumnExists(filename, "units", "enableDantePolling") == false)
            {
                Console.WriteLine("adding ipaddr");
                using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + dir + filename + ";Version=3;"))
                {
                    Console.WriteLine("    1-adding deviceundo");
                    conn.Open();
                    Console.WriteLine("    2-adding deviceundo");
                    // The default of 1 fills existing rows, so the loaders' Convert.ToUInt16 on
                    // enableDantePolling parses "1" instead of failing on an empty value.
                    command = "alter table units add column enableDantePolling integer default 1 ;";
                    Console.WriteLine("    3-adding deviceundo");
                    SQLiteCommand c = new SQLiteCommand(command, conn);
                    Console.WriteLine("    4-adding deviceundo");
                    Console.WriteLine("    5-adding deviceundo");
                    c.ExecuteNonQuery();

                    Console.WriteLine("    6-adding deviceundo");
                    conn.Close();
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
            }
            if (CheckIfColumnExists(filename, "units", "status") == false)
            {
                Console.WriteLine("adding status");
                using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + dir + filename + ";Version=3;"))
                {
                    Console.WriteLine("    1-adding deviceundo");
                    conn.Open();
                    Console.WriteLine("    2-adding deviceundo");
                    command = "alter table units add column status varchar(15) ;";
                    Console.WriteLine("    3-adding deviceundo");
                    SQLiteCommand c = new SQLiteCommand(command, conn);
                    Console.WriteLine("    4-adding deviceundo");
                    Console.WriteLine("    5-adding deviceundo");
                    c.ExecuteNonQuery();

                    Console.WriteLine("    6-adding deviceundo");
                    conn.Close();
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
            }
            Console.WriteLine("end of doTableMods ");
        }

        private static bool CheckIfColumnExists(string filename, string tableName, string columnName)
        {
            if (string.IsNullOrEmpty(filename))
            {
                filename = userfile;
            }
            filename = CheckFileName(filename);
            Console.WriteLine("checking {0} for column {1}", tableName, columnName);
            bool columnExists = false;
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + dir + filename + ";Version=3;"))
            {
                conn.Open();
                SQLiteCommand cmd = conn.CreateCommand();
                cmd.CommandText = String.Format("PRAGMA table_info({0})", tableName);

                SQLiteDataReader rdr = cmd.ExecuteReader();
                int nameIndex = rdr.GetOrdinal("Name");
                while (rdr.Read())
                {
                    if (rdr.GetString(nameIndex).Equals(columnName))
                    {
                        columnExists = true;
                    }
                }
                conn.Close();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            return columnExists;
        }

        /// <summary>
        /// Makes a caller's name usable after dir. "site1" becomes "\site1.sqlite", "\Hall.SQLITE"
        /// stays as it is because the suffix check ignores case, and "a.db" becomes "\a.db.sqlite".
        /// An empty string makes Substring throw ArgumentOutOfRangeException and null throws
        /// NullReferenceException, which is why callers substitute userfile first.
        /// </summary>
        private static string CheckFileName(string filename)
        {
            if (filename.Substring(0, 1) != @"\")
            {
                filename = @"\" + filename;
            }
            if (!filename.ToLower().EndsWith(".sqlite"))
            {
                filename = filename + @".sqlite";
            }
            return filename;
        }
    }
}
