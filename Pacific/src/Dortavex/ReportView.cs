/*
 * Shows a report in an AxViewPro ActiveX preview control, with a toolbar for printing, page
 * navigation, zoom, saving the current page as an EMF file and closing. Home, End, Page Up and
 * Page Down call the same handlers as the paging buttons. The paging handlers keep the form's own
 * counter iNumPaginas in step with the control's CurrentPage and refresh the page label from it.
 * The constructor must run InitializeComponent first, because that is where Preview is created.
 * Callers use the lowercase show(), which opens the form and then selects 100% zoom.
 */
using AxVIEWPR32Lib;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Dortavex
{

	public class ReportView : Form
	{
		/// <summary>
		/// The form's record of the page shown, starting at 1; PSIG and PANT step from this value
		/// rather than reading CurrentPage back from the control.
		/// </summary>
		private short iNumPaginas;

		private ToolStripButton IMP;

		private ToolStripButton PINI;

		private ToolStripButton PANT;

		private ToolStripButton PSIG;

		private ToolStripButton PFIN;

		private ToolStripLabel Zoom;

		private ToolStripComboBox cmbZoom;

		private ToolStripButton GRB;

		private ToolStripButton SAL;

		internal ToolStripLabel NumberPage;

		private ToolStrip tlbPreview;

		public AxViewPro Preview;

		public ReportView()
		{
			// Must stay first: it creates Preview, and the Preview.Left assignment further down
			// would throw if it ran earlier.
			this.InitializeComponent();
			// Lets the form see key presses before the focused preview control does, so
			// form_KeyDown gets the paging keys.
			base.KeyPreview = true;
			base.KeyDown += new KeyEventHandler(this.form_KeyDown);
			base.Resize += new EventHandler(this.form_Resize);
			base.Paint += new PaintEventHandler(this.form_Paint);
			base.Icon = Pacific.Resources.Resource1._081;
			this.Text = "Vista Preliminar";
			base.WindowState = FormWindowState.Maximized;
			base.StartPosition = FormStartPosition.CenterScreen;
			this.BackColor = System.Drawing.SystemColors.ActiveCaptionText;
			base.FormBorderStyle = FormBorderStyle.Sizable;
			this.iNumPaginas = 1;
			this.IMP = new ToolStripButton();
			this.IMP.ToolTipText = "Imprimir";
			this.IMP.Image = Pacific.Resources.Resource1.PRINT7.ToBitmap();
			this.IMP.Click += new EventHandler(this.IMP_Click);
			this.PINI = new ToolStripButton();
			this.PINI.ToolTipText = "Inicio";
			this.PINI.Image = Pacific.Resources.Resource1.first_pg.ToBitmap();
			this.PINI.Click += new EventHandler(this.PINI_Click);
			this.PANT = new ToolStripButton();
			this.PANT.ToolTipText = "Página Anterior";
			this.PANT.Image = Pacific.Resources.Resource1.frst_pag.ToBitmap();
			this.PANT.Click += new EventHandler(this.PANT_Click);
			this.PSIG = new ToolStripButton();
			this.PSIG.ToolTipText = "Página Siguiente";
			this.PSIG.Image = Pacific.Resources.Resource1.last_pag.ToBitmap();
			this.PSIG.Click += new EventHandler(this.PSIG_Click);
			this.PFIN = new ToolStripButton();
			this.PFIN.ToolTipText = "Fin";
			this.PFIN.Image = Pacific.Resources.Resource1.last_pg.ToBitmap();
			this.PFIN.Click += new EventHandler(this.PFIN_Click);
			this.Zoom = new ToolStripLabel();
			this.Zoom.ToolTipText = "Zoom";
			this.Zoom.Text = "Zoom";
			this.cmbZoom = new ToolStripComboBox();
			this.cmbZoom.DropDownStyle = ComboBoxStyle.DropDownList;
			this.cmbZoom.SelectedIndexChanged += new EventHandler(this.cmbZoom_SelectedIndexChanged);
			this.GRB = new ToolStripButton();
			this.GRB.ToolTipText = "Grabar en formato EMF";
			this.GRB.Image = Pacific.Resources.Resource1.Save.ToBitmap();
			this.GRB.Click += new EventHandler(this.GRB_Click);
			this.SAL = new ToolStripButton();
			this.SAL.ToolTipText = "Salir";
			this.SAL.Image = Pacific.Resources.Resource1.Exit.ToBitmap();
			this.SAL.Click += new EventHandler(this.SAL_Click);
			this.NumberPage = new ToolStripLabel();
			this.tlbPreview = new ToolStrip();
			this.tlbPreview = new ToolStrip();
			this.tlbPreview.GripStyle = ToolStripGripStyle.Hidden;
			this.tlbPreview.Items.AddRange(new ToolStripItem[]
			{
				this.IMP,
				this.PINI,
				this.PANT,
				this.PSIG,
				this.PFIN,
				this.Zoom,
				this.cmbZoom,
				this.GRB,
				this.SAL,
				this.NumberPage
			});
			// Top 20 leaves space for the toolbar strip above the preview.
			this.Preview.Left = 0;
			this.Preview.Top = 20;
			// The order of these entries must match the case numbers in
			// cmbZoom_SelectedIndexChanged; index 5 is the 100% that show() selects.
			this.cmbZoom.Items.Add("30%");
			this.cmbZoom.Items.Add("50%");
			this.cmbZoom.Items.Add("70%");
			this.cmbZoom.Items.Add("80%");
			this.cmbZoom.Items.Add("90%");
			this.cmbZoom.Items.Add("100%");
			this.cmbZoom.Items.Add("130%");
			this.cmbZoom.Items.Add("150%");
			this.cmbZoom.Items.Add("200%");
			this.Controls.Add(this.Preview);
			this.Controls.Add(this.tlbPreview);
		}

		private void GRB_Click(object sender, EventArgs e)
		{
			// An empty answer skips saving. Otherwise only the current page is written as name.emf
			// under the TEMP folder beside the executable; for example, "resumen" becomes
			// StartupPath\TEMP\resumen.emf.
			string nombrePagina = InputBox.ShowInputBox("Nombre de la Página:" + Environment.NewLine + "Se grabará en el directorio TEMP de Dortavex Soft", "Grabar Página", "", 100, 100, "HOLA");
			if (nombrePagina.Length > 0)
			{
				this.Preview.ExportPage(Application.StartupPath + "\\TEMP\\" + nombrePagina + ".emf", this.Preview.CurrentPage);
				MessageBox.Show(string.Concat(new object[]
				{
					"Se grabó la página: ",
					this.Preview.CurrentPage,
					Environment.NewLine,
					"En ",
					Application.StartupPath,
					"\\TEMP\\",
					nombrePagina,
					".emf"
				}), "Información", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			}
		}

		private void SAL_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		private void IMP_Click(object sender, EventArgs e)
		{
			this.Preview.Action = (VIEWPR32Lib.enumAction)2;
		}

		private void cmbZoom_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Any index outside 0 to 8, such as -1 when nothing is selected, leaves the zoom
			// unchanged.
			switch (this.cmbZoom.SelectedIndex)
			{
			case 0:
				this.Preview.Zoom = 30;
				break;
			case 1:
				this.Preview.Zoom = 50;
				break;
			case 2:
				this.Preview.Zoom = 70;
				break;
			case 3:
				this.Preview.Zoom = 80;
				break;
			case 4:
				this.Preview.Zoom = 90;
				break;
			case 5:
				this.Preview.Zoom = 100;
				break;
			case 6:
				this.Preview.Zoom = 130;
				break;
			case 7:
				this.Preview.Zoom = 150;
				break;
			case 8:
				this.Preview.Zoom = 200;
				break;
			}
		}

		/// <summary>
		/// Sizes the preview to the form minus 10 pixels of width and 55 of height, so a 1024 by
		/// 768 form gives a 1014 by 713 preview. The Resize handler repeats the same sizing.
		/// </summary>
		private void form_Paint(object sender, PaintEventArgs e)
		{
			this.Preview.Width = this.Width - 10;
			this.Preview.Height = this.Height - 55;
		}

		private void form_Resize(object sender, EventArgs e)
		{
			this.Preview.Width = this.Width - 10;
			this.Preview.Height = this.Height - 55;
		}

		private void PFIN_Click(object sender, EventArgs e)
		{
			// Moves both the counter and the control to the last page, so PANT can step back from
			// there.
			this.iNumPaginas = this.Preview.TotalPages;
			this.Preview.CurrentPage = this.Preview.TotalPages;
			this.Preview.Preview();
			this.NumberPage.Text = string.Concat(new object[]
			{
				"Página: ",
				this.Preview.TotalPages,
				"/",
				this.Preview.TotalPages
			});
		}

		private void PSIG_Click(object sender, EventArgs e)
		{
			// Advances only while the counter is below TotalPages. On page 3 of 3, a click keeps
			// the page and just refreshes the label to "Página: 3/3".
			if (this.Preview.TotalPages > this.iNumPaginas)
			{
				this.iNumPaginas += 1;
				this.Preview.CurrentPage = this.iNumPaginas;
				this.Preview.Preview();
			}
			this.NumberPage.Text = string.Concat(new object[]
			{
				"Página: ",
				this.iNumPaginas,
				"/",
				this.Preview.TotalPages
			});
		}

		private void PANT_Click(object sender, EventArgs e)
		{
			// Also requires the counter to be within TotalPages; if the counter is past the page
			// count, it does not move back.
			if (this.iNumPaginas > 1 && this.Preview.TotalPages >= this.iNumPaginas)
			{
				this.iNumPaginas -= 1;
				this.Preview.CurrentPage = this.iNumPaginas;
				this.Preview.Preview();
			}
			this.NumberPage.Text = string.Concat(new object[]
			{
				"Página: ",
				this.iNumPaginas,
				"/",
				this.Preview.TotalPages
			});
		}

		private void PINI_Click(object sender, EventArgs e)
		{
			this.iNumPaginas = 1;
			this.Preview.CurrentPage = 1;
			this.Preview.Preview();
			this.NumberPage.Text = "Página: 1/" + Convert.ToString(this.Preview.TotalPages);
		}

		/// <summary>
		/// Escape asks for confirmation before closing, while the SAL button closes without asking.
		/// Prior and Next are the Page Up and Page Down keys.
		/// </summary>
		private void form_KeyDown(object sender, KeyEventArgs e)
		{
			switch (e.KeyCode)
			{
			case Keys.Escape:
				if (MessageBox.Show("¿Deseas abandonar la consulta?", "Consultas", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
				{
					this.Close();
				}
				break;
			case Keys.Prior:
				this.PANT_Click(sender, e);
				break;
			case Keys.Next:
				this.PSIG_Click(sender, e);
				break;
			case Keys.Home:
				this.PINI_Click(sender, e);
				break;
			case Keys.End:
				this.PFIN_Click(sender, e);
				break;
			}
		}

		/// <summary>
		/// Selecting index 5 after Show fires cmbZoom_SelectedIndexChanged and sets 100% zoom. The
		/// page label stays empty until the first paging action.
		/// </summary>
		public void show()
		{
			this.Show();
			this.cmbZoom.SelectedIndex = 5;
		}

		/// <summary>
		/// Creates and initializes the ActiveX control inside BeginInit and EndInit, loading its
		/// saved state from the form's resources. The small sizes set here are replaced by the
		/// resize handlers once the form is shown.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager componentResourceManager = new System.ComponentModel.ComponentResourceManager(typeof(ReportView));
			this.Preview = new AxViewPro();
			this.Preview.BeginInit();
			base.SuspendLayout();
			this.Preview.Enabled = true;
			this.Preview.Location = new Point(12, 12);
			this.Preview.Name = "Preview";
			this.Preview.OcxState = (AxHost.State)componentResourceManager.GetObject("Preview.OcxState");
			this.Preview.Size = new System.Drawing.Size(25, 20);
			this.Preview.TabIndex = 0;
			base.ClientSize = new System.Drawing.Size(115, 46);
			base.Controls.Add(this.Preview);
			base.Name = "ReportView";
			base.StartPosition = FormStartPosition.CenterScreen;
			this.Preview.EndInit();
			base.ResumeLayout(false);
		}
	}
}
