/*
 * A login dialog that checks a typed password with the Permisos class, either for a menu option or
 * for an authorization option, depending on which constructor built it. On accept it opens the
 * company database through DataBase. It reads CONX_DP from tblEmpresas on a second connection to
 * decide whether the check uses an external connection. It then calls AccesoPassword or
 * AutorizacionPassword. A passing check stores the user code and sets UsuariOk and
 * DialogResult.OK, and callers read UsuarioAutorizado and UsuariOk once the dialog returns.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Data.SqlClient;
using PS_PermisosNET;
using System.Data.Common;

namespace Pacific
{
    /// <summary>
    /// Login dialog that checks a password either for menu access or for an authorization option,
    /// depending on which constructor built it.
    /// </summary>
    public class SisLogin : System.Windows.Forms.Form
    {
        short companyId;
        /// <summary>
        /// 0 sends Accept_Click to AccesoPassword and 1 sends it to AutorizacionPassword. Only the
        /// constructors set it.
        /// </summary>
        short iTipoDePermiso;
        /// <summary>
        /// Set only by the menu-access constructor. It stays null in authorization mode.
        /// </summary>
        Permisos.PSProyectos psProyectoActual;
        Permisos.OpcionesDeAutorizacion psOpcionAutorizacion;
        /// <summary>
        /// Stays empty in authorization mode, because only the menu-access constructor assigns it.
        /// </summary>
        string sOpcionDeMenu = "";
        internal string conexionDelfinEmpresas = "";
        string usuarioAutorizacion = "";
        /// <summary>
        /// Starts false and becomes true only on a passing check, so closing with Cancel or Escape
        /// leaves it false.
        /// </summary>
        private bool usuariOk;

        // usuario
        public string UsuarioAutorizado { get { return usuarioAutorizacion; } }
        public bool UsuariOk { get { return this.usuariOk; } }

        /// <summary>
        /// Menu-access mode. The permission type is 0, and the project and menu option are checked
        /// on accept.
        /// </summary>
        public SisLogin(short companyId, string conexionBDEmpresas, Permisos.PSProyectos proyectoActualPacific, string opcionMenu)
        {
            this.companyId = companyId;            
            iTipoDePermiso = 0;
            conexionDelfinEmpresas = conexionBDEmpresas;
            this.psProyectoActual = proyectoActualPacific;
            this.sOpcionDeMenu = opcionMenu;
            InitializeComponent();
        }

        /// <summary>
        /// Authorization mode. The permission type is 1. The ref project argument is not stored, so
        /// only the authorization option is used.
        /// </summary>
        public SisLogin(short companyId, string conexionBDEmpresas, ref Permisos.PSProyectos proyectoActualPacific, ref Permisos.OpcionesDeAutorizacion opcionAutorizacion)
        {
            this.companyId = companyId;
            iTipoDePermiso = 1;
            psOpcionAutorizacion = opcionAutorizacion;
            conexionDelfinEmpresas = conexionBDEmpresas;
            InitializeComponent();
        }

        #region codigo_generado

        /// <summary>
        /// Owns ToolTip1, which is created with this container.
        /// </summary>
        private System.ComponentModel.IContainer components;
        internal System.Windows.Forms.GroupBox GroupBox2;
        internal System.Windows.Forms.Button Cancel;
        internal System.Windows.Forms.Button Accept;
        internal System.Windows.Forms.Label Label3;
        internal System.Windows.Forms.Label Label2;
        internal System.Windows.Forms.TextBox Pass;
        internal System.Windows.Forms.TextBox User;
        internal System.Windows.Forms.ToolTip ToolTip1;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.GroupBox2 = new System.Windows.Forms.GroupBox();
            this.Cancel = new System.Windows.Forms.Button();
            this.Accept = new System.Windows.Forms.Button();
            this.Label3 = new System.Windows.Forms.Label();
            this.Label2 = new System.Windows.Forms.Label();
            this.Pass = new System.Windows.Forms.TextBox();
            this.User = new System.Windows.Forms.TextBox();
            this.ToolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.GroupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // GroupBox2
            // 
            this.GroupBox2.Controls.Add(this.Cancel);
            this.GroupBox2.Controls.Add(this.Accept);
            this.GroupBox2.Controls.Add(this.Label3);
            this.GroupBox2.Controls.Add(this.Label2);
            this.GroupBox2.Controls.Add(this.Pass);
            this.GroupBox2.Controls.Add(this.User);
            this.GroupBox2.Location = new System.Drawing.Point(13, 5);
            this.GroupBox2.Name = "GroupBox2";
            this.GroupBox2.Size = new System.Drawing.Size(261, 76);
            this.GroupBox2.TabIndex = 4;
            this.GroupBox2.TabStop = false;
            // 
            // Cancel
            // 
            this.Cancel.Image = global::Pacific.Properties.Resources.Cancel;
            this.Cancel.Location = new System.Drawing.Point(192, 44);
            this.Cancel.Name = "Cancel";
            this.Cancel.Size = new System.Drawing.Size(60, 25);
            this.Cancel.TabIndex = 3;
            this.ToolTip1.SetToolTip(this.Cancel, "Cancelar");
            this.Cancel.UseVisualStyleBackColor = true;
            this.Cancel.Click += new System.EventHandler(this.Cancel_Click);
            // 
            // Accept
            // 
            this.Accept.Image = global::Pacific.Properties.Resources.KeyEnter;
            this.Accept.Location = new System.Drawing.Point(192, 14);
            this.Accept.Name = "Accept";
            this.Accept.Size = new System.Drawing.Size(60, 25);
            this.Accept.TabIndex = 2;
            this.ToolTip1.SetToolTip(this.Accept, "Aceptar");
            this.Accept.UseVisualStyleBackColor = true;
            this.Accept.Click += new System.EventHandler(this.Accept_Click);
            this.Accept.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.Accept_KeyPress);
            // 
            // Label3
            // 
            this.Label3.AutoSize = true;
            this.Label3.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Label3.Location = new System.Drawing.Point(7, 48);
            this.Label3.Name = "Label3";
            this.Label3.Size = new System.Drawing.Size(75, 15);
            this.Label3.TabIndex = 3;
            this.Label3.Text = "Contraseña:";
            // 
            // Label2
            // 
            this.Label2.AutoSize = true;
            this.Label2.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Label2.Location = new System.Drawing.Point(7, 24);
            this.Label2.Name = "Label2";
            this.Label2.Size = new System.Drawing.Size(75, 15);
            this.Label2.TabIndex = 2;
            this.Label2.Text = "Usuario       :";
            // 
            // Pass
            // 
            this.Pass.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Pass.Location = new System.Drawing.Point(88, 45);
            this.Pass.Name = "Pass";
            this.Pass.PasswordChar = '*';
            this.Pass.Size = new System.Drawing.Size(98, 21);
            this.Pass.TabIndex = 1;
            this.Pass.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.Pass_KeyPress);
            // 
            // User
            // 
            this.User.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.User.Location = new System.Drawing.Point(88, 16);
            this.User.Name = "User";
            this.User.Size = new System.Drawing.Size(98, 21);
            this.User.TabIndex = 0;
            this.User.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.User_KeyPress);
            // 
            // SisLogin
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(288, 95);
            this.Controls.Add(this.GroupBox2);
            this.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SisLogin";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Usuario";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SisLogin_FormClosing);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.SisLogin_KeyDown);
            this.GroupBox2.ResumeLayout(false);
            this.GroupBox2.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// KeyPreview is true, so the form sees Escape even while a text box or button has focus.
        /// </summary>
        private void SisLogin_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape) { Cancel_Click(sender, e); }
        }

        private void Cancel_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Disposes the form as it closes, so the instance cannot be shown again after closing. A
        /// modal dialog is left to its caller: disposing it inside ShowDialog throws.
        /// </summary>
        private void SisLogin_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!this.Modal)
                this.Dispose();
        }

        private void Accept_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            // Pressing Enter while the Accept button has focus submits the same way a click does.
            if (e.KeyChar == Convert.ToChar(Keys.Return))
            {
                Accept_Click(sender, e); 
            }
        }

        private void Accept_Click(object sender, System.EventArgs e)
        {
            bool bAllow = false;
            // Becomes true only when the company's CONX_DP value is non-empty. It is passed to
            // both permission checks.
            bool ConexionExterna = false;
            string conex_str = "";
            DbConnection conn = null;
            // The empty value is passed on to DataBase. Any connection string given to the
            // constructor is dropped here.
            conexionDelfinEmpresas = "";
            DataBase dbManager = new DataBase(Application.StartupPath, companyId, conexionDelfinEmpresas);
            conn = dbManager.CreateDBConnection();
            conn.Open();
            // A non-empty CONX_DP for the company marks the permission check as using an external
            // connection. If several rows match, the last value wins. tblEmpresas is in Delfin.mdb.
            DbConnection connDelfin = new DataBase(Application.StartupPath, companyId, conexionDelfinEmpresas).CreateDBConnectionDelfin(Application.StartupPath, conexionDelfinEmpresas);
            connDelfin.Open();
            // companyId is a short, so its text in the query holds only digits and possibly a
            // minus sign.
            DbDataReader rs2 = dbManager.ExecuteReader("SELECT CONX_DP FROM tblEmpresas WHERE NUM_EMP=" + Convert.ToString(companyId) + ";", connDelfin);
            while (rs2.Read())
            {
                conex_str = Convert.ToString(rs2["CONX_DP"]);
            }
            rs2.Close();            
            connDelfin.Close();
            if (conex_str.Length > 0) { ConexionExterna = true; }

            Permisos perm = new Permisos();
            
            if (iTipoDePermiso == 0)
            {
                // Both checks receive only Pass.Text. The User text box is not read anywhere in
                // this method.
                bAllow = perm.AccesoPassword(dbManager.ConnectionString, ConexionExterna, psProyectoActual, sOpcionDeMenu, Pass.Text, true);
            }
            else
            {
                bAllow = perm.AutorizacionPassword(dbManager.ConnectionString, ConexionExterna, psOpcionAutorizacion, Pass.Text, true);
            }
            conn.Close();
            
            // On failure the user name is cleared and focus returns to it. On success UsuariOk is
            // set and the dialog closes with OK.
            if (!bAllow)
            {
                // Clears any code left from an earlier passing attempt on the same form.
                usuarioAutorizacion = "";
                User.Clear();
                User.Focus();
                return;
            }
            // Read from the same Permisos instance after its check passed, so this call must come
            // after AccesoPassword or AutorizacionPassword.
            usuarioAutorizacion = perm.CodigoDelUsuario(); // obtiene el código del usuario autorizado
            usuariOk = true;
            // On a modal form, setting DialogResult closes it. FormClosing then skips Dispose
            // because Modal is true.
            this.DialogResult = DialogResult.OK;
        }

        private void User_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            // Single quotes are swallowed so they never reach text that may be placed in SQL.
            if (e.KeyChar == Convert.ToChar("'"))
            {
                e.Handled = true;
                return;
            }
            // Enter only moves focus to the password box. The key is not marked handled.
            if (e.KeyChar == Convert.ToChar(Keys.Enter))
            {
                Pass.Focus();
            }
        }

        private void Pass_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            // The same quote filter as the user box applies here.
            if (e.KeyChar == Convert.ToChar("'"))
            {
                e.Handled = true;
                return;
            }
            // Enter in the password box submits the form the same way the Accept button does.
            if (e.KeyChar == Convert.ToChar(Keys.Enter))
            {
                // Accept_Click does not clear the password box on failure, so the typed password
                // stays for another try.
                this.Accept_Click(sender, e);
            }
        }
    }
}
