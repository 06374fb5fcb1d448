/*
 * The constructor reads the machine code once into machineCode. 确定_Click passes that code and the
 * entered text to the owner's check, so the dialog's result is both isValid and the code the owner
 * stores. A failed check leaves the dialog open for another try.
 */
using System;
using System.Windows.Forms;

namespace WindowsFormsApplication1
{
    /// <summary>
    /// Registration: shows this machine's code, takes a registration code and checks it with the
    /// main window's ValidateRegistrationCode against owner.SecretKey. A valid code is stored with
    /// SaveRegistrationCode and sets isValid, which the caller reads to enable button44. An empty
    /// code, or any code while the machine code cannot be read, is not valid.
    /// </summary>
    public partial class 注册 : Form
    {
        /// <summary>
        /// Reset at every attempt, so a cancel after failed tries leaves it false.
        /// </summary>
        public bool isValid;
        private 视觉编辑主界面 owner;
        private string machineCode;

        public 注册(视觉编辑主界面 owner)
        {
            InitializeComponent();
            this.owner = owner;
            // Only NotImplementedException is caught; any other exception from GenerateMachineCode
            // leaves the constructor.
            try
            {
                machineCode = owner.GenerateMachineCode();
                机器码.Text = machineCode;
            }
            catch (NotImplementedException ex)
            {
                // The machine code is read through WMI (System.Management); where it is not
                // implemented there is no machine code to register.
                machineCode = null;
                机器码.Text = "无法读取本机机器码: " + ex.Message;
            }
        }

        private void 确定_Click(object sender, EventArgs e)
        {
            string code = 注册码.Text;
            isValid = false;
            if (machineCode != null && !string.IsNullOrEmpty(code))
                isValid = owner.ValidateRegistrationCode(machineCode, code, owner.SecretKey);
            if (isValid)
            {
                // The code is saved before the dialog closes, so the caller finds it stored when
                // it reads isValid.
                owner.SaveRegistrationCode(code);
                MessageBox.Show("注册成功");
                // Close() on this modal form yields Cancel from ShowDialog, because 确定 sets no
                // DialogResult; callers therefore learn the outcome from isValid.
                Close();
            }
            else
            {
                MessageBox.Show("注册码无效");
            }
        }

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.机器码 = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.注册码 = new System.Windows.Forms.TextBox();
            this.确定 = new System.Windows.Forms.Button();
            this.取消 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            //
            // label1
            //
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 15);
            this.label1.Name = "label1";
            this.label1.Text = "机器码";
            //
            // 机器码
            //
            this.机器码.Location = new System.Drawing.Point(80, 12);
            this.机器码.Name = "机器码";
            this.机器码.ReadOnly = true;
            this.机器码.Size = new System.Drawing.Size(300, 21);
            //
            // label2
            //
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 45);
            this.label2.Name = "label2";
            this.label2.Text = "注册码";
            //
            // 注册码
            //
            this.注册码.Location = new System.Drawing.Point(80, 42);
            this.注册码.Name = "注册码";
            this.注册码.Size = new System.Drawing.Size(300, 21);
            //
            // 确定
            //
            this.确定.Location = new System.Drawing.Point(224, 78);
            this.确定.Name = "确定";
            this.确定.Size = new System.Drawing.Size(75, 23);
            this.确定.Text = "注册";
            this.确定.Click += new System.EventHandler(this.确定_Click);
            //
            // 取消
            //
            this.取消.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.取消.Location = new System.Drawing.Point(305, 78);
            this.取消.Name = "取消";
            this.取消.Size = new System.Drawing.Size(75, 23);
            this.取消.Text = "取消";
            //
            // 注册
            //
            this.AcceptButton = this.确定;
            this.CancelButton = this.取消;
            this.ClientSize = new System.Drawing.Size(394, 114);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.机器码);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.注册码);
            this.Controls.Add(this.确定);
            this.Controls.Add(this.取消);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "注册";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "注册";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox 机器码;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox 注册码;
        private System.Windows.Forms.Button 确定;
        private System.Windows.Forms.Button 取消;
    }
}
