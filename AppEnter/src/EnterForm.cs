/*
 * Runs the login dialog for a SQL Server backed application and keeps the shared connection in
 * DBShell.Translator pointed at the server and database the user picks. If all four saved values
 * are given, the constructor fills the fields and leaves the connection attempt to Load, which
 * with AutoLogon closes the form with OK as soon as the connection opens. Otherwise the server and
 * database pickers are wired: picking a server connects at server level and lists its databases,
 * and picking a database reconnects to it. The login button reconnects and saves the user name,
 * password, database and server to the registry, and the Extra button shows or hides the picker
 * panel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;
using WorkWithBD;

namespace AppEnter
{
    /// <summary>
    /// Класс, отвечающий за экран входа в систему.
    /// </summary>
    public class EnterForm : Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label LOGIN_LABEL;
        private System.Windows.Forms.TextBox LOGIN_INPUT;
        private System.Windows.Forms.TextBox PASS_INPUT;
        private System.Windows.Forms.Label PASS_LABEL;
        private System.Windows.Forms.LinkLabel linkLabel1;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button Extra;
        /// <summary>
        /// Public panel holding SERVER_SELECT, DB_SELECT and createNewDBButton; its handlers are
        /// attached at run time, not in InitializeComponent.
        /// </summary>
        public ConnectOnEnter connectOnEnter1;

        /// <summary>
        /// Поле для записи имени базы данных
        /// </summary>
        private string InputDBName
        {
            get;
            set;
        }

        /// <summary>
        /// Поле для записи имени сервера
        /// </summary>
        private string InputServerName
        {
            get;
            set;
        }

        /// <summary>
        /// Скрипт создания базы данных, разбитый на пакеты по строкам GO
        /// </summary>
        private object CreationScript
        {
            get;
            set;
        }

        /// <summary>
        /// Содержит значение присутствия чек-бокса автологона
        /// </summary>
        private bool AutoLogon
        {
            get;
            set;
        }

        /// <summary>
        /// Used by ServerList_Add to re-enter itself on the UI thread through Invoke when called
        /// from another thread.
        /// </summary>
        private delegate void AddServerCallback(object text);

        /// <summary>
        /// Same role as AddServerCallback, for ClearServerList, which takes no argument.
        /// </summary>
        private delegate void ClearServerListCallback();

        /// <summary>
        /// Gap in pixels between the bottom of the Extra button and the bottom of the form. It is
        /// recomputed from the real layout once the form is set up, and Extra_CheckedChanged adds
        /// it to the bottom of whichever control should end the form.
        /// </summary>
        int interval = 15;
        /// <summary>
        /// Конструктор формы Входа в систему.
        /// </summary>
        public EnterForm(string dbName, string serverName, string password, string login, object creationScript, bool autoLogon)
        {
            Application.DoEvents();
            InitializeComponent();

            this.CreationScript = creationScript;
            this.AutoLogon = autoLogon;

            // This branch runs only when the password, login, database name and server name are
            // all non-empty. The connection is then tried in EnterForm_Load, and the picker
            // handlers are wired there if that attempt does not end the dialog.
            if (!string.IsNullOrEmpty(password) && !string.IsNullOrEmpty(login) && !string.IsNullOrEmpty(dbName) && !string.IsNullOrEmpty(serverName))
            {
                LOGIN_INPUT.Text = login;
                PASS_INPUT.Text = password;

                this.InputDBName = dbName;
                this.InputServerName = serverName;

                this.Load += new EventHandler(EnterForm_Load);

            }
            else
            {
                this.InputDBName = dbName;
                this.InputServerName = serverName;
                
                // The handlers are attached here or in EnterForm_Load, never both, so each fires
                // once per user action.
                this.connectOnEnter1.createNewDBButton.Click += new EventHandler(createNewDBButton_Click);
                this.connectOnEnter1.SERVER_SELECT.SelectedIndexChanged += new EventHandler(SERVER_SELECT_SelectedIndexChanged);
                this.connectOnEnter1.DB_SELECT.SelectedIndexChanged += new EventHandler(DB_SELECT_SelectedIndexChanged);

                UpdateServers();
                if (DBShell.Translator.DBState == ConnectionState.Open)
                {
                    UpdateLogins();
                }
                this.Text = Application.ProductName;
                // Worked example with the design values: Extra.Top is 143 and Extra.Height is 23.
                // If the form's outer Height is 200, interval becomes 200 - 143 - 23 = 34.
                interval = this.Height - Extra.Top - Extra.Height;
                LOGIN_INPUT.Select();
            }
        }

        private void Time_Tick(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Событие при загрузке формы
        /// </summary>
        private void EnterForm_Load(object sender, EventArgs e)
        {
            // Any open connection is closed first, so SetConnectionParametres builds a new
            // connection from the saved server, database and credentials.
            if (DBShell.Translator.DBState == ConnectionState.Open)
            {
                DBShell.Translator.CloseConnection();
            }
            DBShell.Translator.SetConnectionParametres(this.InputServerName, this.InputServerName.Contains("(local)"), "", this.InputDBName, this.LOGIN_INPUT.Text, this.PASS_INPUT.Text);
            DBShell.Translator.OpenConnection();
            // Only a successful open combined with AutoLogon skips the dialog. Setting
            // DialogResult to OK before Close is what lets the caller treat this as a completed
            // login.
            if (DBShell.Translator.DBState == ConnectionState.Open && AutoLogon)
            {
                DialogResult = DialogResult.OK;
                this.Close();
            }
            else
            {
                // Clearing the fields forces the user to type the credentials again whenever the
                // dialog stays open. This includes the case where the saved values did connect but
                // AutoLogon is off.
                this.LOGIN_INPUT.Text = "";
                this.PASS_INPUT.Text = "";

                DBShell.Translator.CloseConnection();

                this.connectOnEnter1.createNewDBButton.Click += new EventHandler(createNewDBButton_Click);
                this.connectOnEnter1.SERVER_SELECT.SelectedIndexChanged += new EventHandler(SERVER_SELECT_SelectedIndexChanged);
                this.connectOnEnter1.DB_SELECT.SelectedIndexChanged += new EventHandler(DB_SELECT_SelectedIndexChanged);

                UpdateServers();
                if (DBShell.Translator.DBState == ConnectionState.Open)
                {
                    UpdateLogins();
                }
                this.Text = Application.ProductName;
                interval = this.Height - Extra.Top - Extra.Height;
                LOGIN_INPUT.Select();
            }
        }

        /// <summary>
        /// Событие при выборе БД пользователем
        /// </summary>
        private void DB_SELECT_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Reconnects only when a database is actually selected and both login and password are
            // typed; otherwise the change is ignored silently.
            if (connectOnEnter1.DB_SELECT.SelectedItem != null && !string.IsNullOrEmpty(connectOnEnter1.DB_SELECT.Text) && !string.IsNullOrEmpty(this.LOGIN_INPUT.Text) && !string.IsNullOrEmpty(this.PASS_INPUT.Text))
            {
                if (DBShell.Translator.DBState == ConnectionState.Open)
                {
                    DBShell.Translator.CloseConnection();
                }
                // A server name containing "(local)" sets the second argument to true. The login
                // "Администратор" is sent as "sa", the same mapping used by the other connection
                // paths below.
                DBShell.Translator.SetConnectionParametres(connectOnEnter1.SERVER_SELECT.Text, connectOnEnter1.SERVER_SELECT.Text.Contains("(local)"), "", connectOnEnter1.DB_SELECT.Text, this.LOGIN_INPUT.Text == "Администратор" ? "sa" : this.LOGIN_INPUT.Text, this.PASS_INPUT.Text);
                DBShell.Translator.OpenConnection();
                if (DBShell.Translator.DBState == ConnectionState.Open)
                {
                    // OpenSubKey with writable true opens the existing
                    // HKCU\Software\<ProductName>\ key. The chosen database is remembered there
                    // only after the connection succeeded.
                    RegistryKey productKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(string.Format("Software\\{0}\\", Application.ProductName), true);
                    productKey.SetValue("DBName", connectOnEnter1.DB_SELECT.Text);
                    productKey.Close();
                    this.UpdateLogins();
                }
                else
                {
                    MessageBox.Show("Соединение с базой данных приложения не было установлено.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                }
            }
        }

        /// <summary>
        /// Событие при выборе имени SQL сервера
        /// </summary>
        private void SERVER_SELECT_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Runs when a server is chosen. A server with no login or password typed gets a
            // warning instead of a connection attempt.
            if (connectOnEnter1.SERVER_SELECT.SelectedItem != null && !string.IsNullOrEmpty(connectOnEnter1.SERVER_SELECT.Text))
            {
                if (!string.IsNullOrEmpty(this.LOGIN_INPUT.Text) && !string.IsNullOrEmpty(this.PASS_INPUT.Text))
                {

                    if (DBShell.Translator.DBState == ConnectionState.Open)
                    {
                        DBShell.Translator.CloseConnection();
                    }
                    // The database argument is empty, so this connection is made at server level.
                    // That is enough to query master.sys.databases.
                    DBShell.Translator.SetConnectionParametres(connectOnEnter1.SERVER_SELECT.Text, connectOnEnter1.SERVER_SELECT.Text.Contains("(local)"), "", "", this.LOGIN_INPUT.Text == "Администратор" ? "sa" : this.LOGIN_INPUT.Text, this.PASS_INPUT.Text);
                    DBShell.Translator.OpenConnection();
                    if (DBShell.Translator.DBState == ConnectionState.Open)
                    {
                        RegistryKey productKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(string.Format("Software\\{0}\\", Application.ProductName), true);
                        productKey.SetValue("ServerName", connectOnEnter1.SERVER_SELECT.Text);
                        productKey.Close();

                        DataTable data;

                        // The first condition keeps only databases the current login can access.
                        // The next four, joined with AND, drop master, tempdb, model and msdb,
                        // leaving user databases only.
                        List<DBShell.Translator.Condition> conditions = new List<DBShell.Translator.Condition>();
                            conditions.Add(new DBShell.Translator.Condition("has_dbaccess(name)=1"));
                            conditions.Add(new DBShell.Translator.Condition("name", "'master'", DBShell.ExpressionRelation.NotEqual, "AND"));
                            conditions.Add(new DBShell.Translator.Condition("name", "'tempdb'", DBShell.ExpressionRelation.NotEqual, "AND"));
                            conditions.Add(new DBShell.Translator.Condition("name", "'model'", DBShell.ExpressionRelation.NotEqual, "AND"));
                            conditions.Add(new DBShell.Translator.Condition("name", "'msdb'", DBShell.ExpressionRelation.NotEqual, "AND"));
                        data = DBShell.Translator.SelectTable("master.sys.databases",
                                new string[] { "name" }, conditions.ToArray());
                        if (data != null)
                        {
                            if (data.Rows.Count > 0)
                            {
                                // The old database list is replaced only when the server returned
                                // at least one row, so an empty result leaves the previous entries
                                // in place.
                                this.connectOnEnter1.DB_SELECT.Items.Clear();
                                foreach (DataRow row in data.Rows)
                                {
                                    if (!string.IsNullOrEmpty(row["name"].ToString()))
                                    {
                                        this.connectOnEnter1.DB_SELECT.Items.Add(row["name"]);
                                    }
                                }
                                // The value "1" for InputDBName is treated like an empty one, so
                                // nothing is preselected. Setting SelectedIndex raises
                                // DB_SELECT_SelectedIndexChanged, which reconnects to that
                                // database and stores its name in the registry.
                                if (!string.IsNullOrEmpty(this.InputDBName) && this.InputDBName != "1" && this.connectOnEnter1.DB_SELECT.Items.Contains(this.InputDBName))
                                {
                                    for (int i = 0; i < this.connectOnEnter1.DB_SELECT.Items.Count; i++)
                                    {
                                        if (this.connectOnEnter1.DB_SELECT.Items[i].ToString() == this.InputDBName)
                                        {
                                            this.connectOnEnter1.DB_SELECT.SelectedIndex = i;
                                        }
                                    }
                                }

                            }
                            else
                            {
                                // With no user databases on the server, the user is told to type a
                                // new database name and press the create button, which leads to
                                // createNewDBButton_Click.
                                MessageBox.Show("На сервере нет доступных баз данных.\r\nВведите в поле \"База данных\" название новой базы данных, а затем нажмите кнопку \"Создание новой базы данных\".", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                            }
                            data.Dispose();
                        }
                        else
                        {
                            MessageBox.Show("Список баз данных сервера недоступен.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                        }
                    }
                    else
                    {
                        MessageBox.Show("Соединение с сервером не установлено.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                    }
                }
                else
                {
                    MessageBox.Show("Вы не ввели логин или пароль.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                }

            }
        }

        /// <summary>
        /// Добавление сервера в список подключений.
        /// </summary>
        private void ServerList_Add(object text)
        {
            // InvokeRequired is true when the caller is on a thread other than the one that
            // created the combo box. Invoke blocks until the add has run on the UI thread.
            if (connectOnEnter1.SERVER_SELECT.InvokeRequired)
            {
                AddServerCallback callback = new AddServerCallback(ServerList_Add);
                this.Invoke(callback, new object[] { text });
            }
            else
            {
                connectOnEnter1.SERVER_SELECT.Items.Add(text);
            }
        }

        private void ClearServerList()
        {
            // Same marshalling rule as ServerList_Add, so the list is cleared before UpdateServers
            // adds to it, whichever thread calls it.
            if (connectOnEnter1.SERVER_SELECT.InvokeRequired)
            {
                ClearServerListCallback callback = new ClearServerListCallback(ClearServerList);
                this.Invoke(callback, new object[] { });
            }
            else
            {
                connectOnEnter1.SERVER_SELECT.Items.Clear();
            }
        }

        /// <summary>
        /// Обновление информации о серверах. 
        /// </summary>
        private void UpdateServers()
        {
            // Each row of the data source table becomes "ServerName\second column". For example,
            // "HOST" and "SQLEXPRESS" give "HOST\SQLEXPRESS". A null table leaves the list empty
            // apart from the machine name check below.
            DataTable dataSources = DBShell.Translator.GetDataSources();
            ClearServerList();
            if (dataSources != null)
            {
                foreach (DataRow row in dataSources.Rows)
                {
                    ServerList_Add(row["ServerName"].ToString() + @"\" + row[1].ToString());
                }
                dataSources.Dispose();
            }
            // The bare machine name is added only if it is not already listed and the SQL Server
            // tools registry key under the current user has AutoRegisteredLocalServers equal to
            // "1".
            if (!connectOnEnter1.SERVER_SELECT.Items.Contains(Environment.MachineName))
            {
                if (Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Microsoft SQL Server\100\Tools\Shell\") != null && Convert.ToString(Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Microsoft SQL Server\100\Tools\Shell\").GetValue("AutoRegisteredLocalServers")) == "1")
                {
                    ServerList_Add(Environment.MachineName);
                }
            }
        }

        /// <summary>
        /// Обновление списка логинов для автодополнения.
        /// </summary>
        private void UpdateLogins()
        {
            DataTable result = new DataTable();
            foreach (DataRow row in result.Rows)
            {
                LOGIN_INPUT.AutoCompleteCustomSource.Add(row["USER_LOGIN"].ToString());
            }
        }

        /// <summary>
        /// Нажатие на появляющуюся при регистрации ссылку Регистрация.
        /// </summary>
        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            ConnectionState state = DBShell.Translator.DBState;
        }

        /// <summary>
        /// Нажатие на кнопку Авторизация Вход.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            // An empty login fails at once with DialogResult reset to None. Without that reset,
            // button1's designer DialogResult of OK would close the form.
            if (!string.IsNullOrEmpty(this.LOGIN_INPUT.Text))
            {
                
                //Устанавливает параметры подключения.
                if (!string.IsNullOrEmpty(connectOnEnter1.SERVER_SELECT.Text) && !string.IsNullOrEmpty(connectOnEnter1.DB_SELECT.Text))
                {
                    if (!connectOnEnter1.SERVER_SELECT.Text.Equals(this.InputServerName))
                    {
                        this.InputServerName = connectOnEnter1.SERVER_SELECT.Text;
                    }
                    if (!connectOnEnter1.DB_SELECT.Text.Equals(this.InputDBName))
                    {
                        this.InputDBName = connectOnEnter1.DB_SELECT.Text;
                    }
                }
                if (DBShell.Translator.DBState == ConnectionState.Open)
                {
                    DBShell.Translator.CloseConnection();
                }
                // If either name is still empty, no connection is attempted here, and the
                // open-state check below decides whether the dialog may close.
                if (!string.IsNullOrEmpty(this.InputServerName) && !string.IsNullOrEmpty(this.InputDBName))
                {
                    // The value "1" in either name counts as "not configured", and the user is
                    // sent to the Extra panel instead.
                    if (this.InputServerName != "1" && this.InputDBName != "1")
                    {
                        DBShell.Translator.SetConnectionParametres(this.InputServerName, this.InputServerName.Contains("(local)"), "", this.InputDBName, this.LOGIN_INPUT.Text == "Администратор" ? "sa" : this.LOGIN_INPUT.Text, PASS_INPUT.Text);
                        DBShell.Translator.OpenConnection();
                    }
                    else
                    {
                        MessageBox.Show("Нажмите кнопку \"Дополнительно\" и введите имя сервера и имя базы данных приложения.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                        this.DialogResult = DialogResult.None;
                        return;
                    }
                }
            }
            else
            {
                MessageBox.Show("Вы не ввели логин или пароль.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                this.DialogResult = DialogResult.None;
                return;
            }
            // Reached on every path that did not return. A closed connection keeps the dialog open
            // by resetting DialogResult to None.
            if (DBShell.Translator.DBState != ConnectionState.Open)
            {
                MessageBox.Show("Нет соединения с базой.\r\nНажмите кнопку \"Дополнительно\" и введите имя сервера и имя базы данных приложения.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                this.DialogResult = DialogResult.None;
                return;
            }

            // The user name is stored after the "Администратор" to "sa" mapping, so the saved
            // value matches the login that actually connected.
            ExportImport.Registry.WriteRegistryValue("UserName", this.LOGIN_INPUT.Text == "Администратор" ? "sa" : this.LOGIN_INPUT.Text, (int)RegistryValueKind.String);
            string protectedPassword = null;
            List<byte> bytes = new List<byte>();
            bytes.AddRange(Encoding.UTF8.GetBytes(this.PASS_INPUT.Text));
            // Пароль хранится зашифрованным ключом текущего пользователя (ProtectedData).
            protectedPassword = Convert.ToBase64String(ProtectedData.Protect(bytes.ToArray(), null, DataProtectionScope.CurrentUser));
            ExportImport.Registry.WriteRegistryValue("Password", protectedPassword, (int)RegistryValueKind.String);
            bytes.Clear();

            // The database and server names are saved last, after the credentials, and only after
            // a confirmed open connection.
            ExportImport.Registry.WriteRegistryValue("DBName", this.InputDBName, (int)RegistryValueKind.String);
            ExportImport.Registry.WriteRegistryValue("ServerName", this.InputServerName, (int)RegistryValueKind.String);
        }

        /// <summary>
        /// Увеличение и уменьшение окна Входа в зависимости от отжатого флага дополнительно.
        /// </summary>
        private void Extra_CheckedChanged(object sender, EventArgs e)
        {
            // The form counts as collapsed when its height is at most the Extra button's bottom
            // plus interval. With the example interval of 34, collapsed height is 143 + 23 + 34 =
            // 200 and expanded height is 169 + 82 + 34 = 285, since the panel sits at Top 169 with
            // Height 82.
            if (this.Height <= Extra.Top + Extra.Height + interval)
            {
                this.Height = connectOnEnter1.Top + connectOnEnter1.Height + interval;
                // The panel is enabled only while it is shown, so its controls cannot take focus
                // or input while they are cut off below the form.
                connectOnEnter1.Enabled = true;
                Extra.Text = "Дополнительно << ";
            }
            else if (this.Height > Extra.Top + Extra.Height + interval)
            {
                this.Height = Extra.Top + Extra.Height + interval;
                connectOnEnter1.Enabled = false;
                Extra.Text = "Дополнительно >> ";
            }
            // The arrows in the caption mark the expanded state. On expanding, the remembered
            // server is reselected, which raises SERVER_SELECT_SelectedIndexChanged and refreshes
            // the database list.
            if (Extra.Text.Contains("<<"))
            {
                if (!string.IsNullOrEmpty(this.InputServerName) && this.InputServerName != "1")
                {
                    if (connectOnEnter1.SERVER_SELECT.Items.Contains(this.InputServerName))
                    {
                        for (int i = 0; i < connectOnEnter1.SERVER_SELECT.Items.Count; i++)
                        {
                            if (connectOnEnter1.SERVER_SELECT.Items[i].ToString() == this.InputServerName)
                            {
                                connectOnEnter1.SERVER_SELECT.SelectedIndex = i;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Кнопка создания новой базы данных
        /// </summary>
        public void createNewDBButton_Click(object sender, EventArgs e)
        {
            // The connection is closed before creation, and the name dictionaries in
            // GuidToNameDictionary are replaced with empty ones. This way nothing from the
            // previously connected database carries over.
            DBShell.Translator.CloseConnection();
            GuidToNameDictionary.GuidToName = new Dictionary<string, string>();
            GuidToNameDictionary.ListOfNames = new List<string>();         
            // GetDirectoryName on the path plus "\" drops the trailing separator, and then
            // "\<ProductName>\" is appended with any ":" removed from the product name. For
            // example, "...\AppData\Local" becomes "...\AppData\Local\<ProductName>\".
            string programFolder = Path.GetDirectoryName(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\") + "\\" + Application.ProductName.Replace(":", "") + "\\";
            string newDBName = this.connectOnEnter1.DB_SELECT.Text;
            // Items.Contains compares the typed text with the listed names exactly, so only an
            // identical existing name is rejected.
            if (this.connectOnEnter1.DB_SELECT.Items.Contains(this.connectOnEnter1.DB_SELECT.Text))
            {
                MessageBox.Show("На сервере есть База данных с таким именем.\r\nВведите имя новой базы данных отличное от имеющихся.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                return;
            }
            DialogResult demoAnswer = MessageBox.Show("Заполнить справочники демонстрационными данными? \r\nЕсли Вы уже ознакомились с программой и приступаете к работе по заполнению справочников, то нажмите \"Нет\", " +
                "и все справочники будут пустыми. \r\nЕсли Вы изучаете возможности программы, то нажмите \"Да\" - справочники будут заполнены примерными данными - это позволит Вам " +
                "ознакомиться с тем, каким образом нужно вводить данные.\r\nНезависимо от Вашего ответа будут заполнены некоторые общие справочники, например, категорий проживающих, " +
                "которые Вы сможете дополнить.", Application.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
            // Скрипт обрезается и получает имя базы ниже: это делается с копией, а исходный скрипт
            // возвращается после создания, чтобы следующая база создавалась из него же.
            object fullScript = CreationScript;
            // Clone gives a new array referring to the same immutable strings. Replacing elements
            // below therefore changes only the copy, and fullScript keeps the original batches.
            CreationScript = ((string[])CreationScript).Clone();
            if (demoAnswer != DialogResult.Yes)
            {
                string[] t = (string[])CreationScript;
                // Answering No keeps only the first 159 batches of the script and drops the ones
                // after them.
                Array.Resize(ref t, 159);
                CreationScript = t;
            }

            if (CreationScript.GetType() == typeof(string[]))
            {
                // Every occurrence of the placeholder "MyBase" in each batch becomes the new
                // database name before the script is run.
                for (int i = 0; i < ((string[])CreationScript).Length; i++)
                {
                    ((string[])CreationScript)[i] = ((string[])CreationScript)[i].Replace("MyBase", newDBName);
                }

                // The settings array passes the server name, login and password, then "False" and
                // "0" as strings. The login is passed as typed, without the "sa" mapping.
                bool res = Transaction.ConnectToNewBD(programFolder, newDBName, 
                    new string[] { connectOnEnter1.SERVER_SELECT.Text, LOGIN_INPUT.Text, PASS_INPUT.Text, Convert.ToString(false), Convert.ToString(0) }, (string[])CreationScript);
                if (res == true)
                {
                    MessageBox.Show("Создание базы данных прошло успешно.", Application.ProductName, MessageBoxButtons.OK);
                }
            }
            // Restored on every path that gets past the duplicate-name check, so a later creation
            // again starts from the full script.
            CreationScript = fullScript;
        }

        private void EnterForm_Activated(object sender, EventArgs e)
        {
        }

        private void InsertIntoCreatedDB()
        {
        }        

        private void EnterForm_Shown(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Disposes the designer container when disposing explicitly, then lets Form release the
        /// rest.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls in code. The login field accepts at most 20 characters and the
        /// password field at most 10, and shortcuts are turned off in both. Enter triggers button1
        /// (OK) and Escape triggers button2 (Cancel). The connection panel is disabled and placed
        /// at Top 169, just below the initial client height of 168, so it stays out of view until
        /// Extra enlarges the form.
        /// </summary>
        private void InitializeComponent()
        {
            this.LOGIN_LABEL = new System.Windows.Forms.Label();
            this.LOGIN_INPUT = new System.Windows.Forms.TextBox();
            this.PASS_INPUT = new System.Windows.Forms.TextBox();
            this.PASS_LABEL = new System.Windows.Forms.Label();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.Extra = new System.Windows.Forms.Button();
            this.connectOnEnter1 = new ConnectOnEnter();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // LOGIN_LABEL
            // 
            this.LOGIN_LABEL.AutoSize = true;
            this.LOGIN_LABEL.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.LOGIN_LABEL.Location = new System.Drawing.Point(21, 27);
            this.LOGIN_LABEL.Name = "LOGIN_LABEL";
            this.LOGIN_LABEL.Size = new System.Drawing.Size(38, 13);
            this.LOGIN_LABEL.TabIndex = 0;
            this.LOGIN_LABEL.Text = "Логин";
            // 
            // LOGIN_INPUT
            // 
            this.LOGIN_INPUT.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            this.LOGIN_INPUT.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.CustomSource;
            this.LOGIN_INPUT.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.LOGIN_INPUT.Location = new System.Drawing.Point(72, 22);
            this.LOGIN_INPUT.MaxLength = 20;
            this.LOGIN_INPUT.Name = "LOGIN_INPUT";
            this.LOGIN_INPUT.ShortcutsEnabled = false;
            this.LOGIN_INPUT.Size = new System.Drawing.Size(138, 23);
            this.LOGIN_INPUT.TabIndex = 1;
            this.LOGIN_INPUT.WordWrap = false;
            // 
            // PASS_INPUT
            // 
            this.PASS_INPUT.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.PASS_INPUT.Location = new System.Drawing.Point(72, 48);
            this.PASS_INPUT.MaxLength = 10;
            this.PASS_INPUT.Name = "PASS_INPUT";
            this.PASS_INPUT.PasswordChar = '*';
            this.PASS_INPUT.ShortcutsEnabled = false;
            this.PASS_INPUT.Size = new System.Drawing.Size(138, 23);
            this.PASS_INPUT.TabIndex = 2;
            this.PASS_INPUT.WordWrap = false;
            // 
            // PASS_LABEL
            // 
            this.PASS_LABEL.AutoSize = true;
            this.PASS_LABEL.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.PASS_LABEL.Location = new System.Drawing.Point(21, 53);
            this.PASS_LABEL.Name = "PASS_LABEL";
            this.PASS_LABEL.Size = new System.Drawing.Size(45, 13);
            this.PASS_LABEL.TabIndex = 2;
            this.PASS_LABEL.Text = "Пароль";
            // 
            // linkLabel1
            // 
            this.linkLabel1.Enabled = false;
            this.linkLabel1.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.linkLabel1.Location = new System.Drawing.Point(245, 149);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new System.Drawing.Size(225, 23);
            this.linkLabel1.TabIndex = 5;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = "Регистрация";
            this.linkLabel1.UseMnemonic = false;
            this.linkLabel1.Visible = false;
            this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            // 
            // button1
            // 
            this.button1.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button1.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.button1.Location = new System.Drawing.Point(21, 86);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 3;
            this.button1.Text = "Войти";
            this.button1.UseMnemonic = false;
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // button2
            // 
            this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button2.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.button2.Location = new System.Drawing.Point(135, 86);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(75, 23);
            this.button2.TabIndex = 4;
            this.button2.Text = "Отмена";
            this.button2.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.LOGIN_LABEL);
            this.groupBox1.Controls.Add(this.LOGIN_INPUT);
            this.groupBox1.Controls.Add(this.button2);
            this.groupBox1.Controls.Add(this.button1);
            this.groupBox1.Controls.Add(this.PASS_LABEL);
            this.groupBox1.Controls.Add(this.PASS_INPUT);
            this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.groupBox1.Location = new System.Drawing.Point(8, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(232, 125);
            this.groupBox1.TabIndex = 8;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Вход в программу";
            // 
            // Extra
            // 
            this.Extra.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.Extra.Location = new System.Drawing.Point(21, 143);
            this.Extra.Name = "Extra";
            this.Extra.Size = new System.Drawing.Size(113, 23);
            this.Extra.TabIndex = 6;
            this.Extra.Text = "Дополнительно >>";
            this.Extra.UseVisualStyleBackColor = true;
            this.Extra.Click += new System.EventHandler(this.Extra_CheckedChanged);
            // 
            // connectOnEnter1
            // 
            this.connectOnEnter1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.connectOnEnter1.Enabled = false;
            this.connectOnEnter1.Location = new System.Drawing.Point(8, 169);
            this.connectOnEnter1.Name = "connectOnEnter1";
            this.connectOnEnter1.Size = new System.Drawing.Size(232, 82);
            this.connectOnEnter1.TabIndex = 7;
            // 
            // EnterForm
            // 
            this.AcceptButton = this.button1;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.button2;
            this.ClientSize = new System.Drawing.Size(247, 168);
            this.Controls.Add(this.connectOnEnter1);
            this.Controls.Add(this.Extra);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.linkLabel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EnterForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Shown += new System.EventHandler(this.EnterForm_Shown);
            this.Activated += new System.EventHandler(this.EnterForm_Activated);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
        }
        
    }
}
