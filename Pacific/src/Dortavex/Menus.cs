/*
 * Edits one user's menu access. On load it lists the company's users in a drop-down, and each
 * selection rebuilds a checked tree of that user's menu rows: top-level nodes come from TIPO_MENU
 * 0, and children from rows whose TIPO_MENU equals the parent's COD_MENU. F10 deletes the user's
 * rows and writes back the top-level nodes found in the profile template, raising checkMenu for
 * the session user; F3 deletes the rows unless the profile is 1. Each action opens a new DataBase
 * for companyId.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Windows.Forms;

namespace Dortavex
{
	/// <summary>
	/// Summary description for Menus.
	/// </summary>
	public class Menus  : System.Windows.Forms.Form
	{
        /// <summary>
        /// DECLARACION DE VARIABLE DE DELEGADO...
        /// </summary>
        private System.Windows.Forms.ComboBox Usuarios;
        /// <summary>
        /// GrabarMenu passes the tree, the saved node's name, its check state for both flags, and
        /// the user's code.
        /// </summary>
        public delegate void afterCheckMenu(object sender, string nameMenu, bool enabledMenu, bool ocultar, string userMenu);
        /// <summary>
        /// GrabarMenu raises it directly, so a handler must be attached before saving the menu of
        /// the user given as codUser.
        /// </summary>
        public event afterCheckMenu checkMenu;

        #region DECLARACION DE VARIABLES

        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.CheckBox Ocultar;
        internal System.Windows.Forms.ToolStrip FunctionsBar;
        internal System.Windows.Forms.ToolStripButton FunctionDelete;
        internal System.Windows.Forms.ToolStripButton FunctionHelp;
        internal System.Windows.Forms.ToolStripButton FunctionEscape;
        private System.Windows.Forms.TreeView Menues;

        private string appPath = "";
        private string connectionString = "";
        /// <summary>
        /// The constructor sets this to "", and it is passed to each DataBase, which builds its own
        /// Delfin connection string.
        /// </summary>
        internal string conexionDelfinEmpresas = "";
        private short companyId = 0;
        /// <summary>
        /// Code of the session user; saving this user's menu is what raises checkMenu.
        /// </summary>
        private string codUser = "";
        /// <summary>
        /// Table name placed into every menu query of this form.
        /// </summary>
        private string tableMenu = "";
        /// <summary>
        /// Compared with MODULO_EDICION when the template options are read for saving.
        /// </summary>
        private short projectPS = 0;
        /// <summary>
        /// Help file name, opened from the Help folder under %SystemRoot%.
        /// </summary>
        private string manualPS = "";
        internal System.Windows.Forms.ToolStripButton FunctionSave;
        #endregion

        #region MENUES CONSTRUCTORES
        public Menus(string appPath, short companyId, string conexionBDEmpresas, string connectionString, string codUser,string tableMenu, short codeProjectPS, string manualLansaNix)
        {
            this.appPath = appPath;
            this.companyId = companyId;
            this.projectPS = codeProjectPS;
            this.conexionDelfinEmpresas = "";
            this.connectionString = connectionString;
            this.codUser = codUser;
            this.tableMenu = tableMenu;
            this.manualPS = manualLansaNix;
            InitializeComponent();
        }
        #endregion

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Menus));
            this.Menues = new System.Windows.Forms.TreeView();
            this.Usuarios = new System.Windows.Forms.ComboBox();
            this.Ocultar = new System.Windows.Forms.CheckBox();
            this.FunctionsBar = new System.Windows.Forms.ToolStrip();
            this.FunctionSave = new System.Windows.Forms.ToolStripButton();
            this.FunctionDelete = new System.Windows.Forms.ToolStripButton();
            this.FunctionHelp = new System.Windows.Forms.ToolStripButton();
            this.FunctionEscape = new System.Windows.Forms.ToolStripButton();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.FunctionsBar.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // Menues
            // 
            this.Menues.CheckBoxes = true;
            this.Menues.Location = new System.Drawing.Point(12, 46);
            this.Menues.Name = "Menues";
            this.Menues.Size = new System.Drawing.Size(334, 312);
            this.Menues.TabIndex = 0;
            // 
            // Usuarios
            // 
            this.Usuarios.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.Usuarios.FormattingEnabled = true;
            this.Usuarios.Location = new System.Drawing.Point(47, 17);
            this.Usuarios.Name = "Usuarios";
            this.Usuarios.Size = new System.Drawing.Size(299, 23);
            this.Usuarios.TabIndex = 1;
            this.Usuarios.SelectedIndexChanged += new System.EventHandler(this.Usuarios_SelectedIndexChanged);
            // 
            // Ocultar
            // 
            this.Ocultar.AutoSize = true;
            this.Ocultar.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Ocultar.Location = new System.Drawing.Point(12, 362);
            this.Ocultar.Name = "Ocultar";
            this.Ocultar.Size = new System.Drawing.Size(68, 19);
            this.Ocultar.TabIndex = 3;
            this.Ocultar.Text = "Ocultar";
            this.Ocultar.UseVisualStyleBackColor = true;
            // 
            // FunctionsBar
            // 
            this.FunctionsBar.Dock = System.Windows.Forms.DockStyle.None;
            this.FunctionsBar.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.FunctionsBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.FunctionSave,
            this.FunctionDelete,
            this.FunctionHelp,
            this.FunctionEscape});
            this.FunctionsBar.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.VerticalStackWithOverflow;
            this.FunctionsBar.Location = new System.Drawing.Point(363, 1);
            this.FunctionsBar.Name = "FunctionsBar";
            this.FunctionsBar.Size = new System.Drawing.Size(51, 242);
            this.FunctionsBar.TabIndex = 4;
            this.FunctionsBar.Text = "ToolStrip1";
            this.FunctionsBar.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.FunctionsBar_ItemClicked);
            // 
            // FunctionSave
            // 
            this.FunctionSave.AutoSize = false;
            this.FunctionSave.Image = ((System.Drawing.Image)(resources.GetObject("FunctionSave.Image")));
            this.FunctionSave.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.FunctionSave.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.FunctionSave.Name = "FunctionSave";
            this.FunctionSave.Size = new System.Drawing.Size(50, 57);
            this.FunctionSave.Text = "F10";
            this.FunctionSave.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            // 
            // FunctionDelete
            // 
            this.FunctionDelete.AutoSize = false;
            this.FunctionDelete.Image = ((System.Drawing.Image)(resources.GetObject("FunctionDelete.Image")));
            this.FunctionDelete.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.FunctionDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.FunctionDelete.Name = "FunctionDelete";
            this.FunctionDelete.Size = new System.Drawing.Size(50, 57);
            this.FunctionDelete.Text = "F3";
            this.FunctionDelete.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.FunctionDelete.ToolTipText = "Eliminar";
            // 
            // FunctionHelp
            // 
            this.FunctionHelp.AutoSize = false;
            this.FunctionHelp.Image = ((System.Drawing.Image)(resources.GetObject("FunctionHelp.Image")));
            this.FunctionHelp.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.FunctionHelp.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.FunctionHelp.Name = "FunctionHelp";
            this.FunctionHelp.Size = new System.Drawing.Size(50, 57);
            this.FunctionHelp.Text = "F1";
            this.FunctionHelp.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.FunctionHelp.ToolTipText = "Ayuda";
            // 
            // FunctionEscape
            // 
            this.FunctionEscape.AutoSize = false;
            this.FunctionEscape.Image = ((System.Drawing.Image)(resources.GetObject("FunctionEscape.Image")));
            this.FunctionEscape.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.FunctionEscape.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.FunctionEscape.Name = "FunctionEscape";
            this.FunctionEscape.Size = new System.Drawing.Size(50, 57);
            this.FunctionEscape.Text = "Esc";
            this.FunctionEscape.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.FunctionEscape.ToolTipText = "Salir";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(12, 16);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(29, 22);
            this.pictureBox1.TabIndex = 2;
            this.pictureBox1.TabStop = false;
            // 
            // Menus
            // 
            this.ClientSize = new System.Drawing.Size(414, 388);
            this.Controls.Add(this.FunctionsBar);
            this.Controls.Add(this.Ocultar);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.Usuarios);
            this.Controls.Add(this.Menues);
            this.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Menus";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Accesos";
            this.Load += new System.EventHandler(this.Menus_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Menus_FormClosing);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Menus_KeyDown);
            this.FunctionsBar.ResumeLayout(false);
            this.FunctionsBar.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}

        #region METODOS
        private void FillControls()
        {
            // Every user except the code DEPURADO is listed, ordered by name, as an ItemData built
            // from NOM_USU and COD_USU.
            DataBase db = new DataBase(appPath, companyId, conexionDelfinEmpresas);

            System.Data.Common.DbConnection cnx = db.CreateDBConnection();
            cnx.Open();
            DbDataReader availableUsers = db.ExecuteReader("SELECT COD_USU,NOM_USU FROM tblUsuarios WHERE (COD_USU<>'DEPURADO') ORDER BY NOM_USU", cnx);
            while (availableUsers.Read())
            {
                Usuarios.Items.Add(new ItemData(availableUsers.GetString(1), availableUsers.GetString(0)));
            }
            // Setting SelectedIndex to 0 raises SelectedIndexChanged, which loads the first user's
            // menu; with no users the tree stays empty.
            if (Usuarios.Items.Count > 0)
            {
                Usuarios.SelectedIndex = 0;
            }
        }

        private void Menus_Load(object sender, System.EventArgs e)
        {
            FillControls();
        }

        private void Usuarios_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.AppStarting;
            LeeMenu();
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
        }

        private void LeeMenu()
        {
            string nameMenu ="";
            string nameOption = "";
            short typeMenu = 0;
            string sql = "";
            System.Windows.Forms.TreeNode menu = null;
            // Cleared first, so switching users never mixes the nodes of two users.
            Menues.Nodes.Clear();
            ItemData miItem = (ItemData)Usuarios.Items[Usuarios.SelectedIndex];
            // An entry with an empty code leaves the tree empty.
            if (miItem.CodeItem == "")
            {
                return;
            }
            DataBase db = new DataBase(appPath, companyId, conexionDelfinEmpresas);
		
            System.Data.Common.DbConnection cnx = db.CreateDBConnection();
            cnx.Open();
            string userMenu = System.Convert.ToString(miItem.CodeItem);
            this.PerfilDeUsuarioActivo(ref cnx, ref db, ref userMenu);
            // Top-level rows are chosen by user only; the child query below also filters by
            // company.
            DbDataReader dr = db.ExecuteReader("SELECT * FROM " + this.tableMenu + " WHERE COD_USUARIO='" + EscapeSql(userMenu) + "' AND TIPO_MENU=0 ORDER BY COD_MENU;", cnx);
            while (dr.Read())
            {
                nameMenu = dr["NAME_MENU"].ToString();
                // This COD_MENU is the TIPO_MENU of the node's children: a top row with COD_MENU 3
                // gathers the rows with TIPO_MENU 3 as its sub-nodes.
                typeMenu = System.Convert.ToInt16(dr["COD_MENU"]);
                // Nodes are keyed by NAME_MENU, so Nodes[nameMenu] finds this node; with a
                // repeated name it finds the first node with that key.
                Menues.Nodes.Add(nameMenu, dr["CAPTION_MENU"].ToString());
                // Convert.ToBoolean maps 0 to unchecked and any other number to checked.
                Menues.Nodes[nameMenu].Checked = System.Convert.ToBoolean(dr["ENABLE_MENU"]);
                sql = "SELECT NAME_MENU, CAPTION_MENU, ENABLE_MENU FROM " + this.tableMenu + " WHERE TIPO_MENU=" + typeMenu + " AND COD_USUARIO='" + EscapeSql(miItem.CodeItem) + "' AND NUM_EMPRESA=" + db.CompanyID + ";";
                DbDataReader drDetails = db.ExecuteReader(sql, cnx);
                while (drDetails.Read())
                {
                    nameOption = drDetails["NAME_MENU"].ToString();
                    menu = Menues.Nodes[nameMenu];
                    menu.Nodes.Add(nameOption, drDetails["CAPTION_MENU"].ToString());
                    menu.Nodes[nameOption].Checked = System.Convert.ToBoolean(drDetails["ENABLE_MENU"]);
                }
                drDetails.Close();
            }
            dr.Close();
            cnx.Close();
        }

        private void FunctionsBar_ItemClicked(object sender, System.Windows.Forms.ToolStripItemClickedEventArgs e)
        {
            string winhlp32_Path = System.Environment.GetEnvironmentVariable("SystemRoot");
            System.Windows.Forms.ToolStripItem clickedItem = e.ClickedItem;
            // Dispatches by item Name, so toolbar clicks and the keys forwarded from Menus_KeyDown
            // reach the same code.
            switch (clickedItem.Name)
            {
                case "FunctionSave":
                    GrabarMenu();
                    break;
                case "FunctionDelete":
                    BorrarMenu();
                    break;
                case "FunctionHelp":
                    FunctionStatic.WinHelp(0, winhlp32_Path + @"\Help\" + manualPS, System.Convert.ToInt32(System.Windows.Forms.HelpNavigator.Topic), System.Convert.ToInt32(31));
                    break;
                case "FunctionEscape":
                    this.Close();
                    break;
            }

        }

        private void Menus_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            // A modal dialog is left to its caller: disposing it inside ShowDialog throws.
            if (!this.Modal)
                base.Dispose();
        }

        private void Menus_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // KeyPreview is set, so the form sees F1, F3, F10 and Esc before its controls do;
            // while the form is disabled, they are ignored.
            if (this.Enabled == false)
            {
                return;
            }
            System.Windows.Forms.ToolStripItemClickedEventArgs F1 = new System.Windows.Forms.ToolStripItemClickedEventArgs(FunctionHelp);
            System.Windows.Forms.ToolStripItemClickedEventArgs F3 = new System.Windows.Forms.ToolStripItemClickedEventArgs(FunctionDelete);
            System.Windows.Forms.ToolStripItemClickedEventArgs F10 = new System.Windows.Forms.ToolStripItemClickedEventArgs(FunctionSave);
            System.Windows.Forms.ToolStripItemClickedEventArgs Esc = new System.Windows.Forms.ToolStripItemClickedEventArgs(FunctionEscape);
            switch (e.KeyCode)
            {
                case Keys.F10:
                    FunctionsBar_ItemClicked(this.FunctionsBar, F10);
                    break;
                case Keys.F3:
                    FunctionsBar_ItemClicked(this.FunctionsBar, F3);
                    break;
                case Keys.F1:
                    FunctionsBar_ItemClicked(this.FunctionsBar, F1);
                    break;
                case Keys.Escape:
                    FunctionsBar_ItemClicked(this.FunctionsBar, Esc);
                    break;
            }


        }
        /// <summary>
        /// Returns 0 when the user code has no row. Otherwise TIP_USU is converted with
        /// Convert.ToSByte, so "1" gives 1, and text that is not a number from -128 to 127 throws.
        /// </summary>
        private short PerfilDeUsuarioActivo(ref System.Data.Common.DbConnection cnxMenusUsuario, ref DataBase dbPerfil, ref string usuarioMenu)
        {
            DbDataReader drPerfiles = dbPerfil.ExecuteReader("SELECT TIP_USU FROM tblUsuarios WHERE COD_USU='" + EscapeSql(usuarioMenu) + "';", cnxMenusUsuario);

            if (drPerfiles.HasRows)
            {
                string tipUsu = "";
                short codPerfil = 0;
                drPerfiles.Read();
                tipUsu = drPerfiles.GetString(0);
                codPerfil = System.Convert.ToSByte(tipUsu);
                return codPerfil;
            }
            return 0;
        }

        /// <summary>
        /// Replaces the user's stored menu. Every existing row is deleted first. Then each option
        /// in tblPlantillaMenus for the user's profile and this project is compared with the
        /// top-level node names, and each match is inserted again with its check as ENABLE_MENU and
        /// ORDEN_MENU as COD_MENU, in the columns LeeMenu reads.
        /// </summary>
        private void GrabarMenu()
        {
            string caption = "";
            string option = "";
            bool enabled = false;
            short codProfile = 0;
            int j = 0;
            //***** INICIO DEL PROCESO PARA BORRAR MENUS ANTERIORES *******
            ItemData miItem = (ItemData)Usuarios.Items[Usuarios.SelectedIndex];
            DataBase db = new DataBase(appPath, companyId, conexionDelfinEmpresas);

            System.Data.Common.DbConnection cnx = db.CreateDBConnection();
            // ExecuteCommand opens and closes cnx itself, so the delete has to run before cnx.Open
            // below; reversing them would call Open on an open connection.
            db.ExecuteCommand("DELETE FROM " + this.tableMenu + " WHERE COD_USUARIO='" + EscapeSql(miItem.CodeItem) + "';", cnx);
            cnx.Open();
            //******* FIN DEL PROCESO PARA BORRAR MENUS ANTERIORES **************
            string userMenu = System.Convert.ToString(miItem.CodeItem);
            // A user with no row gives profile 0, so the template rows with COD_PERFIL 0 are read.
            codProfile = this.PerfilDeUsuarioActivo(ref cnx, ref db, ref userMenu);
            string PerfilAdministradorActivo = System.Convert.ToString(codProfile);
            // ***** INICIO DEL PROCESO PARA VOLVER A GRABAR EL MENU ********
            DbDataReader drOptions = db.ExecuteReader("SELECT NOMBRE_OPCION,ORDEN_MENU FROM tblPlantillaMenus WHERE (COD_PERFIL=" +
                PerfilAdministradorActivo + ") AND (MODULO_EDICION=" + this.projectPS + ") ORDER BY ORDEN_MENU;", cnx);
            while (drOptions.Read())
            {
                option = drOptions.GetString(0);
                // GetNodeCount(false) counts only top-level nodes, so only their checks are
                // written back; a template option matches when it equals a node's Name, which is
                // its NAME_MENU.
                for (j = 0; j < Menues.GetNodeCount(false); j++)
                {
                    caption = Menues.Nodes[j].Name;
                    if (option == caption)
                    {
                        enabled = Menues.Nodes[j].Checked;
                        // The one-argument ExecuteCommand opens a separate connection for each
                        // insert, leaving cnx to drOptions; ORDEN_MENU is read as text and placed
                        // unquoted, so it must hold a number.
                        db.ExecuteCommand("INSERT INTO " + this.tableMenu + " (COD_USUARIO,NUM_EMPRESA,COD_MENU,TIPO_MENU,NAME_MENU,CAPTION_MENU,ENABLE_MENU) VALUES ('"
                             + EscapeSql(miItem.CodeItem) + "'," + db.CompanyID + "," + drOptions.GetString(1) + ",0,'" + EscapeSql(option) + "','"
                             + EscapeSql(Menues.Nodes[j].Text) + "'," + (enabled ? 1 : 0) + ");");

                        if (miItem.CodeItem == this.codUser)
                        {
                            this.checkMenu(Menues, caption, enabled, enabled, miItem.CodeItem);
                        }

                        // Only the first node with the option's name is written.
                        break;
                    }
                }
            }
            drOptions.Close();
            //******* FIN DEL PROCESO PARA VOLVER A GRABAR EL MENU **********
            cnx.Close();

        }

        private void BorrarMenu()
        {
            // No is the default button, so pressing Enter cancels.
            if (MessageBox.Show("¿Deseas borrar el menú al usuario?", "Información", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.No)
            {
                return;
            }

            // ***** INICIO DEL PROCESO PARA BORRAR MENU ********
            ItemData miItem = (ItemData)Usuarios.Items[Usuarios.SelectedIndex];
            DataBase db = new DataBase(appPath, companyId, conexionDelfinEmpresas);

            System.Data.Common.DbConnection cnx = db.CreateDBConnection();
            string userMenu =  System.Convert.ToString(miItem.CodeItem);
            cnx.Open();
            short codProfile = this.PerfilDeUsuarioActivo(ref cnx, ref db, ref userMenu);
            // Closed here because ExecuteCommand below opens cnx again.
            cnx.Close();
            // A user with profile 1 keeps the menu, and no rows are deleted.
            if (codProfile == 1)
            {
                MessageBox.Show("Menú no se puede borrar", "Información", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }
            db.ExecuteCommand("DELETE FROM " + this.tableMenu + " WHERE COD_USUARIO='" + EscapeSql(miItem.CodeItem) + "';", cnx);
            //******* FIN DEL PROCESO PARA BORRAR MENUS **************
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.AppStarting;
            // Reloads the tree, which is empty when no rows remain for the user.
            this.LeeMenu();
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside its SQL string literal: it's becomes
        /// it''s, and null stays null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
        #endregion


    }
}
