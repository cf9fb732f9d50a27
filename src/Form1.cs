/*
 * Lets the user pick an art index file, keeps a one-time copy of it, then rewrites it in place.
 * Clicking the button runs the whole job: it reads two 12-byte entries, copies the first over
 * every index in _Trees and the second over every index in _Leaves, then closes the window.
 */
using System;
using System.Windows.Forms;

namespace HotTreeHack
{
	public class Form1 : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button button1;
		/// <summary>
		/// The same dialog is reused on each click, and its file name and filter are reset first.
		/// </summary>
		private System.Windows.Forms.OpenFileDialog ofd;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public Form1()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.button1 = new System.Windows.Forms.Button();
			this.ofd = new System.Windows.Forms.OpenFileDialog();
			this.SuspendLayout();
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(80, 16);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(112, 23);
			this.button1.TabIndex = 0;
			this.button1.Text = "Make my trees sexy";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// ofd
			// 
			this.ofd.AddExtension = false;
			this.ofd.Title = "Select your ArtIdx.mul file";
			// 
			// Form1
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(248, 62);
			this.Controls.Add(this.button1);
			this.MaximizeBox = false;
			this.Name = "Form1";
			this.Text = "A Sexy Tree Hack";
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			Application.Run(new Form1());
		}

		/// <summary>
		/// These are entry indices, not byte offsets. Each listed entry is overwritten with the
		/// copy of entry 20055.
		/// </summary>
		private static int[] _Trees = new int[]{
						19614,19658,19659,19660,19661,19664,19667,19670,
						19672,19674,19677,19680,19683,19686,19704,19707,
						19710,19713,19777,19778,19779,19780,19799,19800,
						19801,19802,19803,19822,19823,19824,19825,19826,
						19844,19845,19846,21173,21174,21175,21176,21177,
						21178,21179,21180,21181};

		/// <summary>
		/// These are entry indices whose records all receive the copy of entry 20830.
		/// </summary>
		private static int[] _Leaves = new int[]{
													19662,19663,19665,19666,
													19668,19669,19671,19673,
													19675,19676,19678,19679,
													19681,19682,19684,19685,
													19687,19688,19705,19706,
													19708,19709,19711,19712,
													19714,19715,19781,19782,
													19783,19784,19785,19786,
													19787,19788,19789,19790,
													19791,19792,19793,19794,
													19795,19804,19805,19806,
													19807,19808,19809,19810,
													19811,19812,19813,19814,
													19815,19816,19817,19827,
													19828,19829,19830,19831,
													19832,19833,19834,19835,
													19836,19837,19838,19839,
													19847,19848,19849,19850,
													19851,19852,19853,19854,
													19855,19856,19861,19862,
													19863,19865,19866,19867,
													19869,19870,19871,19873,
													19874,19875,19877,19878,
													19879,19881,19882,19883,
													21182,21183,21184,21185,
													21186,21187,21188,21189,
													21190,21191};

		private void button1_Click(object sender, System.EventArgs e)
		{
			this.ofd.FileName = "artidx.mul";
			this.ofd.Filter = "UO Mul Files (*.mul)|*.mul||";

			if( this.ofd.ShowDialog(this) == DialogResult.OK)
			{
				byte[] treeCopy = new byte[12];
				byte[] leafCopy = new byte[12];
				// The copy is kept beside the chosen file under a fixed name, whatever that file
				// is called.
				string backupName = System.IO.Path.Combine(System.IO.Path.GetDirectoryName( this.ofd.FileName ), "artidx.mul.BEFORE_TREE_SEXY_HACK" );

				// The copy is made only when none exists yet, so running the tool again keeps the
				// first copy rather than an already patched one.
				if( !System.IO.File.Exists( backupName ) )
				{
					try
					{
						System.IO.File.Copy( this.ofd.FileName, backupName, false );
					}
					catch
					{
						MessageBox.Show( this, "Failed to make backup file first." );
						return;
					}
				}

				// FileShare.None opens the file for exclusive use while it is patched.
				using( System.IO.FileStream o = new System.IO.FileStream( this.ofd.FileName, System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite, System.IO.FileShare.None) )
				{
					// Entry n starts at byte n * 12. Both source records are read before any
					// writes happen.
					o.Position = 20055 * 12;
					o.Read( treeCopy, 0, 12 );
					o.Position = 20830 * 12;
					o.Read( leafCopy, 0, 12 );

					for( int i = 0; i < _Trees.Length; i++ )
					{
						// For example, entry 19614 is written at byte 19614 * 12 = 235368.
						o.Position = _Trees[i] * 12;
						o.Write( treeCopy, 0, 12 );
					}

					for( int i = 0; i < _Leaves.Length; i++ )
					{
						o.Position = _Leaves[i] * 12;
						o.Write( leafCopy, 0, 12 );
					}

					o.Flush();
				}

				MessageBox.Show( this, "Done!" );
				// Closing the form ends Application.Run, which exits the program.
				this.Close();
			}
		}
	}
}
