/*
 * Builds its controls in code and shows them as a small dialog. The caller sets the public flags
 * and e-mail fields, shows the form, and reads boolReturnPreviewWindow after it closes. OnLoad
 * applies the flags, OnShown may answer at once from configuration, and both buttons end in
 * Responder, which stores the answer and closes.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace LorroRo
{
    /// <summary>
    /// Preview of a pre-invoice or invoice (its PDF file): the user opens it with the system's viewer and accepts or
    /// declines it (boolReturnPreviewWindow); a stamped invoice can be e-mailed from here. Unattended hosts answer
    /// it with the appSetting "RespuestaVistaPrevia" ("Aceptar" or "Rechazar"): the window then closes by itself.
    /// </summary>
    public class frmPreviewRPT : Form
    {
        /// <summary>
        /// Read only in OnLoad, so it must be set before the form is shown.
        /// </summary>
        public bool boolShowCancelBttn = false;
        /// <summary>
        /// Closing by the title bar skips Responder and leaves the value as it was: false, unless
        /// the caller changed it.
        /// </summary>
        public bool boolReturnPreviewWindow = false;
        public bool boolShowEmailSent = false;
        /// <summary>
        /// The five strEMail fields reach ReenviarFactura exactly as set; this form neither fills
        /// nor checks them.
        /// </summary>
        public string strEMail_User = "";
        public string strEMail_PassEnc = "";
        public string strEMail_RFCEmisor = "";
        public string strEMail_TimbreUUID = "";
        public string strEMail_FacturaFolio = "";

        private readonly string _archivo;
        private readonly Button _aceptar = new Button { Text = "Aceptar", Width = 100 };
        private readonly Button _cancelar = new Button { Text = "Cancelar", Width = 100 };
        private readonly Button _abrir = new Button { Text = "Abrir documento", Width = 130 };
        private readonly Button _enviar = new Button { Text = "Enviar por correo", Width = 130 };
        private readonly TextBox _correo = new TextBox { Width = 260 };

        public frmPreviewRPT(string strReportFileName)
        {
            _archivo = strReportFileName;
            Text = "Vista previa";
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(560, 150);
            var documento = new Label { Text = "Documento: " + Path.GetFileName(_archivo), AutoSize = true, Location = new Point(12, 15) };
            _abrir.Location = new Point(12, 45);
            _correo.Location = new Point(12, 80);
            _enviar.Location = new Point(285, 78);
            _aceptar.Location = new Point(340, 112);
            _cancelar.Location = new Point(448, 112);
            Controls.AddRange(new Control[] { documento, _abrir, _correo, _enviar, _aceptar, _cancelar });
            AcceptButton = _aceptar;
            // UseShellExecute lets the operating system pick the viewer from the file's extension.
            // A missing file, or a file type with no program, throws inside the click handler.
            _abrir.Click += (s, e) => Process.Start(new ProcessStartInfo(_archivo) { UseShellExecute = true });
            _aceptar.Click += (s, e) => Responder(true);
            _cancelar.Click += (s, e) => Responder(false);
            _enviar.Click += (s, e) => EnviarCorreo();
        }

        protected override void OnLoad(EventArgs e)
        {
            _cancelar.Visible = boolShowCancelBttn;
            _correo.Visible = _enviar.Visible = boolShowEmailSent;
            base.OnLoad(e);
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            var respuesta = ConfigurationManager.AppSettings["RespuestaVistaPrevia"];
            // Any non-empty value other than "Aceptar" (case ignored) declines, for example
            // "Rechazar", or "aceptar " with a trailing space.
            if (!string.IsNullOrEmpty(respuesta))
                Responder(string.Equals(respuesta, "Aceptar", StringComparison.OrdinalIgnoreCase));
        }

        private void Responder(bool aceptado)
        {
            boolReturnPreviewWindow = aceptado;
            // Close ends ShowDialog, so the answer is already stored when the caller's call
            // returns.
            Close();
        }

        private void EnviarCorreo()
        {
            // The typed address goes unchecked. The form stays open after the message, so another
            // address can be tried.
            bool enviado = new LansaNix.Framework.CFDi.Engine.CFDi().ReenviarFactura(strEMail_User, strEMail_PassEnc, strEMail_RFCEmisor, strEMail_TimbreUUID, strEMail_FacturaFolio, _correo.Text);
            MessageBox.Show(enviado ? "La factura fue enviada a " + _correo.Text + "." : "La factura no pudo ser enviada.", Text);
        }
    }
}
