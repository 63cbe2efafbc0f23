using System.ComponentModel;
using System.ServiceModel.Channels;
using System.ServiceProcess;
using System.ServiceModel;

namespace VerbaPadWinSrv
{
    partial class VerbaPadWinService : ServiceBase
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Método necessário para suporte do Designer - não modifique 
        /// o conteúdo deste método com o editor de código.
        /// </summary>
        private void InitializeComponent()
        {
            this.ServiceName = "VerbaPadService";
        }
    }
}
