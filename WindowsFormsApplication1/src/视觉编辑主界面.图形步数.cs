/*
 * Builds motion steps for the material buffer 素材文件 from points the user picks, and also deletes
 * macro materials and handles some editor UI events. Each generator works out X and Y bytes per
 * step into the shared buffer 临时步数, adds one "停留…ms" row per step to ListStep, and sets 总步数 and
 * back. It then copies the steps into 素材文件 at 1024 + step*1024 + fixture*16. When 中心配置 has a
 * non-zero selection, each fixture's list name is parsed into an index into a fsize-byte block of
 * 中心偏移, and the X and Y bytes there shift or replace that fixture's coordinates. Several
 * generators write 临时步数 before resizing it, so it must already be large enough.
 */
using System;
using DemoControls;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;


namespace WindowsFormsApplication1
{
    public partial class 视觉编辑主界面 : Form
    {
		//删除所选素材
		void button10_Click(object sender, EventArgs e)
		{

			if( 宏素材.SelectedItems.Count > 0)
			{
				素材修改保存=false;
				// The count is taken before the loop because each removal shrinks SelectedItems;
				// every pass handles SelectedItems[0], which is the next remaining selection.
				int 删除数量 = 宏素材.SelectedItems.Count;
			for (int i = 0; i < 删除数量; i++)
			{	
				
					string 名称;
					string 删除名称 = 宏素材.SelectedItems[0].SubItems[1].Text;
					// The file path comes from column 1, e.g. a row named A maps to 根目录\宏素材\A.SOB.
					名称= 根目录 + "\\宏素材\\" + 宏素材.SelectedItems[0].SubItems[1].Text + ".SOB";
					宏素材.Items.Remove( 宏素材.SelectedItems[0]);
				
				if(System.IO.File.Exists(名称)) 
				{
					System.IO.File.Delete(名称);
				}
				
				// Only the first comboBox2 entry matching the deleted name is removed, and the
				// break stops iterating a collection that just changed.
				for (int j = 0; j < comboBox2.Items.Count; j++) {
					if(删除名称==comboBox2.Items[j].ToString())
					{
						comboBox2.Items.Remove(删除名称);
						break;
					}
					
				}
				
				// Remaining rows are renumbered after every removal so column 0 always reads 1..n.
				for (int j = 0; j < 宏素材.Items.Count; j++) {
					宏素材.Items[j].SubItems[0].Text=(j+1).ToString();	
				}

			}
				
			}
		}


		void lTrackBar1_MouseWheel(object sender, MouseEventArgs e)
		{
			Dmx步数保存();
			演示512();
		}
		
		private void lTrackBar1_LValueChanged(object sender, LEventArgs e)
		{

		}
		
		void comboBox3_SelectedIndexChanged(object sender, EventArgs e)
		{

		}

		private void Y1_TextChanged(object sender, EventArgs e)
		{

		}

		private void Y2_TextChanged(object sender, EventArgs e)
		{
		}
		
		/// <summary>
		/// Vertical back-and-forth path: X stays at qi.X while Y ramps from qi.Y to zhong.Y over n
		/// steps, then back over n more, giving 2n steps.
		/// </summary>
		private void 生成直线步数(Point qi,Point zhong)
		{
			ListStep.Items.Clear();  //清空列表
			int Y距离 = zhong.Y-qi.Y;
			// A zero Y distance is forced to 1 so the ramp still moves by one unit.
			if(Y距离==0) Y距离=1;
			int X距离 = zhong.X-qi.X;
			
			素材文件[176]=0x0D;
			素材文件[177]=0x0E;//背景通道

			// Copies the 16 bytes starting at 素材文件[176], whose first two were just set, into the
			// track bar's 通道图 before it is redrawn.
			ByteCopy(lTrackBar1.通道图,0,素材文件,176,16);
			lTrackBar1.重绘();
			
			// Example: Speed 9 gives 360/10/2 = 18 beats, so 36 steps; Speed is read with
			// int.Parse, so non-numeric text throws.
			int 节拍数 = 360/(int.Parse(Speed.Text)+1)/2; //节拍数等于步数 步数=360/(速度+1)
			// When 选中素材列表 is 3, the beat count becomes the number of selected fixtures instead of
			// being derived from Speed.
			if(选中素材列表==3) 
			{
				节拍数 = 已选灯具列表.Items.Count;	
			}
			for (int i = 0; i < 节拍数; i++)
			{	
				
				string 步数名 = (ListStep.Items.Count+1).ToString();
				System.Windows.Forms.ListViewItem 行= ListStep.Items.Add(步数名);
				行.SubItems.Add("停留"+(素材文件[37]*100).ToString()+"ms");

				临时步数[0+i*16]= (byte) (float)qi.X;
				// Each step uses 16 bytes of 临时步数, byte 0 for X and byte 1 for Y; with qi.Y 40,
				// zhong.Y 130 and n 18, step 0 gets 40 and step 17 gets 130.
				临时步数[1+i*16]= (byte) (qi.Y+Y距离*((float)i/(float)(节拍数-1)));



			}
			for (int i = 0; i < 节拍数; i++)
			{
				string 步数名 = (ListStep.Items.Count+1).ToString();
				System.Windows.Forms.ListViewItem 行= ListStep.Items.Add(步数名);
				行.SubItems.Add("停留"+(素材文件[37]*100).ToString()+"ms");
				
				临时步数[(i+节拍数)*16]= (byte) (float)qi.X;
				// Using n-i-1 makes this half run from 130 back to 40, stored after the first n
				// steps.
				临时步数[1+(i+节拍数)*16]= (byte) (qi.Y+Y距离*((float)(节拍数-i-1)/(float)(节拍数-1)));
				
			}
			back.Checked = true;  //节拍完成转入原点

			总步数.Text = (2*节拍数).ToString();  //赋于步数表
			// The buffer grows to 1024 bytes per step only after the steps are written, so the
			// writes above rely on its earlier size.
			Array.Resize(ref 临时步数, (2*节拍数)*1024);//改变大小
			// Loop bounds come from 素材文件[32] (steps) and 素材文件[33] (fixtures), not from the beat
			// count computed here.
			for (int 步号 = 0; 步号 < 素材文件[32]; 步号++)
				{
				for (int 灯号 = 0; 灯号 < 素材文件[33]; 灯号++) 
				{
					
					// A fresh copy per fixture keeps one fixture's offset from carrying over into
					// the next fixture's coordinates.
					byte[] 坐标 = new byte[临时步数.Length];
					ByteCopy(坐标,0,临时步数,0,临时步数.Length);
					// Index 0 of 中心配置 means no offset; any other index selects fsize bytes at
					// SelectedIndex*fsize in 中心偏移.
					if (中心配置.SelectedIndex!=0) {
						byte[] 偏移值=new byte[fsize];
						ByteCopy(偏移值,0,中心偏移,中心配置.SelectedIndex*fsize,fsize);
						String 名称 = 已选灯具列表.Items[灯号].Text;
						
						// The first character picks a bank and the digits before '-' give the
						// index, e.g. B12-3 gives 12 + 0x200 = 524, so bytes 524 (X) and 525 (Y)
						// are read.
						String 通道 = 名称.Substring(0, 1);
						名称=名称.Substring(0, 名称.IndexOf('-')); ;//取R1-C列
						名称 = System.Text.RegularExpressions.Regex.Replace(名称,@"[^\d]*", "");
						int 偏移通道 = int.Parse(名称);
						if (通道=="B") {
							偏移通道+=0x200;
						}
						if (通道=="C") {
							偏移通道+=0x400;
						}
						if (通道=="D") {
							偏移通道+=0x600;
						}
						
						// Offset bytes are centred at 92 for X and 127 for Y; the difference is
						// added and the result clamped to 0..255, e.g. an X byte of 100 moves X by
						// +8.
						int X偏移 = 偏移值[偏移通道]-92;
						int Y偏移 = 偏移值[偏移通道+1]-127;
						if((坐标[步号*16]+X偏移)>0xff) {
							坐标[步号*16]=0xFF;
						} else if((坐标[步号*16]+X偏移)<0x00) {
							坐标[步号*16]=0x00;
						} else {
							坐标[步号*16]=(byte)(坐标[步号*16]+X偏移);
						}

						if((坐标[1+步号*16]+Y偏移)<0x00) {
							坐标[1+步号*16]=0x00;
						} else if((坐标[1+步号*16]+Y偏移)>0xff) {
							坐标[1+步号*16]=0xff;
						} else {
							坐标[1+步号*16]=(byte)(坐标[1+步号*16]+Y偏移);
						}
					}
				   // Each step is a 1024-byte block after the first 1024 bytes, and each fixture
				   // has a 16-byte slot inside it.
				   ByteCopy(素材文件, 1024 + 灯号 * 16+步号*1024, 坐标, 步号 * 16, 16);
					
				}
				}
		}
		
		/// <summary>
		/// Straight slide of p steps from qi to zhong in both X and Y; unlike the line path it adds
		/// no return half, does not resize 临时步数 and leaves 总步数 unchanged.
		/// </summary>
		private void 生成滑步步数(Point qi,Point zhong,int p)
		{
			ListStep.Items.Clear();  //清空列表
			int Y距离 = zhong.Y-qi.Y;
			int X距离 = zhong.X-qi.X;
			素材文件[176]=0x0D;
			素材文件[177]=0x0E;//背景通道
			
			ByteCopy(lTrackBar1.通道图,0,素材文件,176,16);
			lTrackBar1.重绘();

			
			for (int i = 0; i < p; i++)
			{	
				string 步数名 = (ListStep.Items.Count+1).ToString();
				System.Windows.Forms.ListViewItem 行= ListStep.Items.Add(步数名);
				行.SubItems.Add("停留"+(素材文件[37]*100).ToString()+"ms");
				// Example: p 5 from (0,0) to (100,200) puts step 2 at (50,100).
				临时步数[0+i*16]= (byte) (qi.X+X距离*((float)i/(float)(p-1)));
				临时步数[1+i*16]= (byte) (qi.Y+Y距离*((float)i/(float)(p-1)));


			}
			
			
			back.Checked = true;  //节拍完成转入原点
			for (int 步号 = 0; 步号 < 素材文件[32]; 步号++)
				{
				for (int 灯号 = 0; 灯号 < 素材文件[33]; 灯号++) 
				{
					byte[] 坐标 = new byte[临时步数.Length];
					ByteCopy(坐标,0,临时步数,0,临时步数.Length);
					if (中心配置.SelectedIndex!=0) {
						byte[] 偏移值=new byte[fsize];
						ByteCopy(偏移值,0,中心偏移,中心配置.SelectedIndex*fsize,fsize);
						String 名称 = 已选灯具列表.Items[灯号].Text;
						
						String 通道 = 名称.Substring(0, 1);
						名称=名称.Substring(0, 名称.IndexOf('-')); ;//取R1-C列
						名称 = System.Text.RegularExpressions.Regex.Replace(名称,@"[^\d]*", "");
						int 偏移通道 = int.Parse(名称);
						if (通道=="B") {
							偏移通道+=0x200;
						}
						if (通道=="C") {
							偏移通道+=0x400;
						}
						if (通道=="D") {
							偏移通道+=0x600;
						}
						
						int X偏移 = 偏移值[偏移通道]-92;
						int Y偏移 = 偏移值[偏移通道+1]-127;
						if((坐标[步号*16]+X偏移)>0xff) {
							坐标[步号*16]=0xFF;
						} else if((坐标[步号*16]+X偏移)<0x00) {
							坐标[步号*16]=0x00;
						} else {
							坐标[步号*16]=(byte)(坐标[步号*16]+X偏移);
						}

						if((坐标[1+步号*16]+Y偏移)<0x00) {
							坐标[1+步号*16]=0x00;
						} else if((坐标[1+步号*16]+Y偏移)>0xff) {
							坐标[1+步号*16]=0xff;
						} else {
							坐标[1+步号*16]=(byte)(坐标[1+步号*16]+Y偏移);
						}
					}
					
					// Only the X and Y bytes of each slot are written here; the other 14 bytes in
					// 素材文件 keep their values.
					ByteCopy(素材文件, 1024 + 灯号 * 16+步号*1024, 坐标, 步号 * 16, 2);
					
				}
				}
		}
		/// <summary>
		/// Returns p shifted by the fixture's centre offset, with X clamped to 0..190 and Y to
		/// 0..255; with no centre configuration it returns (0x5C,0x80) and ignores p.
		/// </summary>
		Point 各点坐标输出(int 灯号,Point p) //灯号=灯具序号
		{
			Point 各点坐标 = new Point(0x5C,0x80);
			if (中心配置.SelectedIndex!=0) {
				byte[] 偏移值=new byte[fsize];
				ByteCopy(偏移值,0,中心偏移,中心配置.SelectedIndex*fsize,fsize);
				String 名称 = 已选灯具列表.Items[灯号].Text;
				
				String 通道 = 名称.Substring(0, 1);
				名称=名称.Substring(0, 名称.IndexOf('-')); ;//取R1-C列
				名称 = System.Text.RegularExpressions.Regex.Replace(名称,@"[^\d]*", "");
				int 偏移通道 = int.Parse(名称);
				if (通道=="B") {
					偏移通道+=0x200;
				}
				if (通道=="C") {
					偏移通道+=0x400;
				}
				if (通道=="D") {
					偏移通道+=0x600;
				}
				
				int X偏移 = 偏移值[偏移通道];
				int Y偏移 = 偏移值[偏移通道+1];
				double Y加上 = Y偏移-127;
				double X加上 = X偏移-92;
				// Example: p (100,100) with offset bytes 102 and 120 gives (110,93).
				double X坐标 = (double)p.X + X加上;
				double Y坐标 = (double)p.Y + Y加上;
				if (X坐标>190) {
					X坐标=190;
				}
				if (X坐标<0) {
					X坐标=0;
				}
				if (Y坐标>0xff) {
					Y坐标=0xff;
				}
				if (Y坐标<0) {
					Y坐标=0;
				}
				各点坐标.X=(int)X坐标;
				各点坐标.Y=(int)Y坐标;
			}
			return 各点坐标;
		}
		
		/// <summary>
		/// Turns a fixture's offset bytes into a point on a polar display centred at (120,120), or
		/// returns (0x5C,0x80) when no configuration is selected.
		/// </summary>
		Point 原坐标输出(int 灯号)
		{
			Point MyPoint = new Point(0x5C,0x80);
			byte[] 坐标 = new byte[临时步数.Length];
			ByteCopy(坐标,0,临时步数,0,临时步数.Length);
			if (中心配置.SelectedIndex!=0) {
				byte[] 偏移值=new byte[fsize];
				ByteCopy(偏移值,0,中心偏移,中心配置.SelectedIndex*fsize,fsize);
				String 名称 = 已选灯具列表.Items[灯号].Text;
				
				String 通道 = 名称.Substring(0, 1);
				名称=名称.Substring(0, 名称.IndexOf('-')); ;//取R1-C列
				名称 = System.Text.RegularExpressions.Regex.Replace(名称,@"[^\d]*", "");
				int 偏移通道 = int.Parse(名称);
				if (通道=="B") {
					偏移通道+=0x200;
				}
				if (通道=="C") {
					偏移通道+=0x400;
				}
				if (通道=="D") {
					偏移通道+=0x600;
				}
				
				int X偏移 = 偏移值[偏移通道];
				int Y偏移 = 偏移值[偏移通道+1];
				
				// The Y byte sets the radius and the X byte the angle, mirrored to 90 minus the
				// angle and wrapped into 0..360; X 46 and Y 63 give angle 0 and R 50, so the point
				// is (170,120).
				double R = (127-Y偏移)*100.0/128;
				double 角度 = X偏移*360.0/184;
				角度=-角度+90;
				if(角度<0)
				{
					角度=360+角度;	
				}
				double x = 120+R*Math.Cos(角度*Math.PI/180);
				double y = 120+R*Math.Sin(角度*Math.PI/180);
				MyPoint.X=(int)x;
				MyPoint.Y=(int)y;
				
			}
			
			return MyPoint;
		}
		
		private void 生成偏移圆步数(Point qi)  //偏移圆步数计算
		{
			ListStep.Items.Clear();  //清空列表
			// Distance from (120,120); 半径 shows it scaled by 90/100, e.g. 50 becomes 45.
			double R = Math.Sqrt((qi.X-0x78)*(qi.X-0x78)+(qi.Y-0x78)*(qi.Y-0x78)) ;
			半径.Text = (R /100*90).ToString();
			int 半程步数 = 360/(int.Parse(Speed.Text)+1)/2;  //节拍完成一半
			总步数.Text = (半程步数*2).ToString();  
			back.Checked = true;  //节拍完成转入原点

			已选灯具列表.SelectedItems.Clear();
			// Only the last selected fixture is left selected.
			if(已选灯具列表.Items.Count>0)已选灯具列表.Items[已选灯具列表.Items.Count-1].Selected = true;
			
			Point[] 坐标 = new Point[半程步数];
			
			for (int i = 0; i < 半程步数*2; i++)
			{
				string 步数名 = (ListStep.Items.Count+1).ToString();
				System.Windows.Forms.ListViewItem 行= ListStep.Items.Add(步数名);
				行.SubItems.Add("停留"+(素材文件[37]*100).ToString()+"ms");
			}


			for (int 灯号 = 0; 灯号 < 素材文件[33]; 灯号++)
			{
				for (int i = 0; i < 半程步数; i++)
				{
					// Integer degrees per step. For example, 18 beats gives 20 degrees, so 角度 runs
					// 90, 70, 50 and so on.
					int 角度 = 90-360/半程步数*i;
					Point MyPoint = new Point(0,0);
					int X加上 = 0;
					int Y加上 = 0;
					if (中心配置.SelectedIndex!=0) {
						byte[] 偏移值=new byte[fsize];
						ByteCopy(偏移值,0,中心偏移,中心配置.SelectedIndex*fsize,fsize);
						String 名称 = 已选灯具列表.Items[灯号].Text;
						
						String 通道 = 名称.Substring(0, 1);
						名称=名称.Substring(0, 名称.IndexOf('-')); ;//取R1-C列
						名称 = System.Text.RegularExpressions.Regex.Replace(名称,@"[^\d]*", "");
						int 偏移通道 = int.Parse(名称);
						if (通道=="B") {
							偏移通道+=0x200;
						}
						if (通道=="C") {
							偏移通道+=0x400;
						}
						if (通道=="D") {
							偏移通道+=0x600;
						}
						
						X加上 = 偏移值[偏移通道];
						Y加上 = 偏移值[偏移通道+1];
					}
					
					// Y swings around 127-R with an amplitude set by the offset Y byte, while X
					// sweeps 190*i/n shifted by the X byte minus 92; e.g. n 18 and i 9 give 95 + X
					// byte - 92, then both axes are clamped to 0..255.
					MyPoint.Y=(int)(127-R+(127-Y加上)*Math.Sin((角度)*Math.PI/180));
					MyPoint.X=(int)(190*i/半程步数+X加上-92);
					if(MyPoint.X<0) MyPoint.X=0;
					if(MyPoint.X>0xff) MyPoint.X=0xFF;
					if(MyPoint.Y<0) MyPoint.Y=0;
					if(MyPoint.Y>0xff) MyPoint.Y=0xff;
					
						
					
					
					// 坐标 holds one fixture's outbound half and is overwritten for each fixture
					// before it is copied out.
					坐标[i]=MyPoint;
					
				}
				素材文件[176]=0x0D;
				素材文件[177]=0x0E;//背景通道
				
				
				ByteCopy(lTrackBar1.通道图,0,素材文件,176,16);
				lTrackBar1.重绘();
				List<Point> 坐标表 = new List<Point>();
				坐标表.AddRange(坐标);
				int 序号 = 0;
				
				foreach (Point 点 in 坐标表) {
					临时步数[0+序号 * 16]= (byte)点.X;
					临时步数[1+序号 * 16]= (byte)点.Y;
					序号++;
				}
				
				// The reversed half is appended so steps n..2n-1 retrace the path back to its
				// start.
				坐标表.Reverse();
				for (int k = 0; k < 半程步数; k++)
				{
					临时步数[0+序号 * 16]= (byte)坐标表[k].X;
					临时步数[1+序号 * 16]= (byte)坐标表[k].Y;
					序号++;
				}
				
				for (int 步号 = 0; 步号 < 素材文件[32]; 步号++)
				{
					ByteCopy(素材文件, 1024 + 灯号 * 16+步号*1024, 临时步数, 步号 * 16, 16);
				}
				
			}

			
			
		}

		/// <summary>
		/// Single-step fan: each selected fixture points at its raw offset bytes, not re-centred,
		/// or at (0x5C,0x7F) when no centre configuration is selected.
		/// </summary>
		private void 生成扇形()
		{
			总步数.Text = 1.ToString();  //赋于步数表
			ListStep.Items.Clear();  //清空列表
			byte[] 坐标 = new byte[临时步数.Length];
			ByteCopy(坐标,0,临时步数,0,临时步数.Length);
			
			for (int i = 0; i < 1; i++)
			{
				string 步数名 = (ListStep.Items.Count+1).ToString();
				System.Windows.Forms.ListViewItem 行= ListStep.Items.Add(步数名);
				行.SubItems.Add("停留"+(素材文件[37]*100).ToString()+"ms");
			}
			
			int x;int y;
			x=0x5C;
			y=0x7F;

			if (中心配置.SelectedIndex!=0) {
				byte[] 偏移值=new byte[fsize];
				ByteCopy(偏移值,0,中心偏移,中心配置.SelectedIndex*fsize,fsize);
				for (int 灯号 = 0; 灯号 < 已选灯具列表.Items.Count; 灯号++) {
					String 名称 = 已选灯具列表.Items[灯号].Text;
					
					String 通道 = 名称.Substring(0, 1);
					名称=名称.Substring(0, 名称.IndexOf('-')); ;//取R1-C列
					名称 = System.Text.RegularExpressions.Regex.Replace(名称,@"[^\d]*", "");
					int 偏移通道 = int.Parse(名称);
					if (通道=="B") {
						偏移通道+=0x200;
					}
					if (通道=="C") {
						偏移通道+=0x400;
					}
					if (通道=="D") {
						偏移通道+=0x600;
					}
					
					x = 偏移值[偏移通道];
					y = 偏移值[偏移通道+1];
					坐标[灯号*16]=(byte)x;
					坐标[1+灯号*16]=(byte)y;
					
					// Only X and Y go into the fixture's step 0 slot.
					ByteCopy(素材文件, 1024 + 灯号 * 16, 坐标, 灯号 * 16, 2);//复制数据到素材
				}
			} else {
				for (int 灯号 = 0; 灯号 < 已选灯具列表.Items.Count; 灯号++) {
					坐标[灯号*16]=(byte)x;
					坐标[1+灯号*16]=(byte)y;
					ByteCopy(素材文件, 1024 + 灯号 * 16, 坐标, 灯号 * 16, 2);//复制数据到素材
				}
			}

				// Step 0 of the first fixture is copied back into the step buffer.
				ByteCopy(临时步数, 0, 素材文件, 1024,16); 
		}
		/// <summary>
		/// Uses the full 360/(Speed+1) steps with no return half and writes identical steps to
		/// every fixture.
		/// </summary>
		private void 生成八字步数(Point qi)  //八字步数计算
		{
			ListStep.Items.Clear();  //清空列表
			double 圆心距 = Math.Sqrt((qi.X-0x78)*(qi.X-0x78)+(qi.Y-0x78)*(qi.Y-0x78)) ;
			半径.Text = (圆心距 /100*90).ToString();   //赋于半径
			Point 校正点= 坐标输出(qi);//取校正坐标
			int 节拍步数 = 360/(int.Parse(Speed.Text)+1);//计算字模
			Point[] 坐标 = new Point[节拍步数];
			// R equals 圆心距 because 0x78 is 120; 比例 is R/100, e.g. distance 50 gives 0.5.
			double R=Math.Sqrt((qi.X-120.0)*(qi.X-120.0)+(qi.Y-0x78)*(qi.Y-0x78));//降到0-1范围
			double 比例=R/0x64;
			for (int i = 0; i < 节拍步数; i++)//计算运行 坐标
			{
				// X= H +R+R*比例*COS 大圆程序的一部分
				//Y= V +R*比例*SIN
				int 角度 = 90-370/节拍步数*i;//按士型转换成360度位移
				// X swings around the corrected point by 95*比例 and Y around 127 by 127*比例; with 比例
				// 0.5 at angle 0, X is 校正点.X + 47.5 and Y is 127.
				double X=校正点.X+95*比例*Math.Cos((角度)*Math.PI/180);
				double Y=0x7F+0x7f*比例*Math.Sin((角度)*Math.PI/180);
				Point MyPoint = new Point(0,0);
				MyPoint.X=(int)X;
				MyPoint.Y=(int)Y;
				
				if(MyPoint.X<0) MyPoint.X=0;
				if(MyPoint.X>0xff) MyPoint.X=0xFF;
				if(MyPoint.Y<0) MyPoint.Y=0;
				if(MyPoint.Y>0xff) MyPoint.Y=0xff;
				
				坐标[i]=MyPoint;
				
			}

			int 序号 = 0;
			素材文件[176]=0x0D;
			素材文件[177]=0x0E;//背景通道

			ByteCopy(lTrackBar1.通道图,0,素材文件,176,16);
			lTrackBar1.重绘();
			
			List<Point> 坐标表 = new List<Point>();
			坐标表.AddRange(坐标);
			
			foreach (Point 点 in 坐标表) {
				
				string 步数名 = (ListStep.Items.Count+1).ToString();
				System.Windows.Forms.ListViewItem 行= ListStep.Items.Add(步数名);
				行.SubItems.Add("停留"+(素材文件[37]*100).ToString()+"ms");
				
				临时步数[0+序号 * 16]= (byte)点.X;
				临时步数[1+序号 * 16]= (byte)点.Y;
				序号++;
			}
			
			坐标表.Reverse();
			
			// back is cleared and 总步数 counts only the n forward steps.
			back.Checked = false;  //节拍完成转入原点
			总步数.Text = 节拍步数.ToString();  //赋于步数表
			Array.Resize(ref 临时步数, (2*节拍步数)*1024);//改变大小
			for (int 步号 = 0; 步号 < 素材文件[32]; 步号++)
			{
				序号=0;
				for (int 灯号 = 0; 灯号 < 素材文件[33]; 灯号++)
				{
				ByteCopy(素材文件, 1024 + 灯号 * 16 + 步号 * 1024, 临时步数, 步号 * 16, 16);
				}
			}
		}
		/// <summary>
		/// Same path as 生成八字步数 but computed per fixture; with no configuration X加上 and Y加上 stay 0,
		/// so the path is moved by -92 and -127 before clamping.
		/// </summary>
		private void 生成偏移八字步数(Point qi)  //偏移八字步数计算
		{
			ListStep.Items.Clear();  //清空列表
			double 圆心距 = Math.Sqrt((qi.X-0x78)*(qi.X-0x78)+(qi.Y-0x78)*(qi.Y-0x78)) ;
			
			半径.Text = (圆心距 /100*90).ToString();   //赋于半径
			
			Point 校正点= 坐标输出(qi);//取校正坐标
			int 节拍步数 = 360/(int.Parse(Speed.Text)+1);//计算字模
			
			Point[] 坐标 = new Point[节拍步数];
			double R=Math.Sqrt((qi.X-120.0)*(qi.X-120.0)+(qi.Y-0x78)*(qi.Y-0x78));//降到0-1范围
			double 比例=R/0x64;
			for (int i = 0; i < 节拍步数; i++)
			{
				string 步数名 = (ListStep.Items.Count+1).ToString();
				System.Windows.Forms.ListViewItem 行= ListStep.Items.Add(步数名);
				行.SubItems.Add("停留"+(素材文件[37]*100).ToString()+"ms");
			}
			
			for (int 灯号 = 0; 灯号 < 素材文件[33]; 灯号++)
			{	
				for (int i = 0; i < 节拍步数; i++)//计算运行 坐标
				{
					int X加上 = 0;
					int Y加上 = 0;
					if (中心配置.SelectedIndex!=0) {
						byte[] 偏移值=new byte[fsize];
						ByteCopy(偏移值,0,中心偏移,中心配置.SelectedIndex*fsize,fsize);
						String 名称 = 已选灯具列表.Items[灯号].Text;
						String 通道 = 名称.Substring(0, 1);
						名称=名称.Substring(0, 名称.IndexOf('-')); ;//取R1-C列
						名称 = System.Text.RegularExpressions.Regex.Replace(名称,@"[^\d]*", "");
						int 偏移通道 = int.Parse(名称);
						if (通道=="B") {
							偏移通道+=0x200;
						}
						if (通道=="C") {
							偏移通道+=0x400;
						}
						if (通道=="D") {
							偏移通道+=0x600;
						}
						X加上 = 偏移值[偏移通道];
						Y加上 = 偏移值[偏移通道+1];
					}
					
					int 角度 = 90-370/节拍步数*i;//按士型转换成360度位移
					double X=校正点.X+95*比例*Math.Cos((角度)*Math.PI/180)+X加上-92;
					
					double Y=0x7F+0x7f*比例*Math.Sin((角度)*Math.PI/180)+Y加上-127;
					
					Point MyPoint = new Point(0,0);
					MyPoint.X=(int)X;
					MyPoint.Y=(int)Y;
					if(MyPoint.X<0) MyPoint.X=0;
					if(MyPoint.X>0xff) MyPoint.X=0xFF;
					if(MyPoint.Y<0) MyPoint.Y=0;
					if(MyPoint.Y>0xff) MyPoint.Y=0xff;
					坐标[i]=MyPoint;
					
				}
				
				int 序号 = 0;
				素材文件[176]=0x0D;
				素材文件[177]=0x0E;//背景通道

				ByteCopy(lTrackBar1.通道图,0,素材文件,176,16);
				lTrackBar1.重绘();
				List<Point> 坐标表 = new List<Point>();
				坐标表.AddRange(坐标);
				
				foreach (Point 点 in 坐标表) {
					临时步数[0+序号 * 16]= (byte)点.X;
					临时步数[1+序号 * 16]= (byte)点.Y;
					序号++;
				}
				
				坐标表.Reverse();
				back.Checked = false;  //节拍完成转入原点
				总步数.Text = (节拍步数).ToString();  //赋于步数表
				// The resize runs once per fixture; after the first fixture the size no longer
				// changes.
				Array.Resize(ref 临时步数, (节拍步数*2)*1024);//改变大小
				for (int 步号 = 0; 步号 < 素材文件[32]; 步号++)
				{
					ByteCopy(素材文件, 灯号 * 16 +1024+ 步号 * 1024, 临时步数, 步号 * 16, 16);

				}
			}
		}
		
		//生成圆
		private void 生成圆步数(Point qi)  //圆步数计算
		{
			ListStep.Items.Clear();  //清空列表
			double 圆心距 = Math.Sqrt((qi.X-0x78)*(qi.X-0x78)+(qi.Y-0x78)*(qi.Y-0x78)) ;
			
			半径.Text = (圆心距 /100*90).ToString();   //赋于半径
			
			int 节拍数 = 360/(int.Parse(Speed.Text)+1)/2;//计算字模
			
			Point[] 坐标 = new Point[节拍数];
			
			for (int i = 0; i < 节拍数; i++)//计算运行 坐标
			{
				int 角度 = 90-370/节拍数*i;//按士型转换成360度位移
				double X=120+圆心距*Math.Cos(角度*Math.PI/180);
				double Y=120+圆心距*Math.Sin(角度*Math.PI/180);
				Point MyPoint = new Point(0,0);
				MyPoint.X=(int)X;
				MyPoint.Y=(int)Y;
				坐标[i]=坐标输出(MyPoint);//取校正坐标
			}
			int 序号 = 0;
			素材文件[176]=0x0D;
			素材文件[177]=0x0E;//背景通道

			ByteCopy(lTrackBar1.通道图,0,素材文件,176,16);
			lTrackBar1.重绘();
			
			List<Point> 坐标表 = new List<Point>();
			坐标表.AddRange(坐标);
			// Sorting by X makes the steps sweep left to right whatever the angle order; OrderBy
			// is stable, so points with equal X keep their angle order.
			坐标表 = 坐标表.OrderBy(p => p.X).ToList();
			
			foreach (Point 点 in 坐标表) {
				string 步数名 = (ListStep.Items.Count+1).ToString();
				System.Windows.Forms.ListViewItem 行= ListStep.Items.Add(步数名);
				行.SubItems.Add("停留"+(素材文件[37]*100).ToString()+"ms");
				
				临时步数[0+序号 * 16]= (byte)点.X;
				临时步数[1+序号 * 16]= (byte)点.Y;
				序号++;
			}

			坐标表.Reverse();
			
			// The second half walks the reversed list, descending X, back to the start.
			for (int i = 0; i < 节拍数; i++)
			{
				string 步数名 = (ListStep.Items.Count+1).ToString();
				System.Windows.Forms.ListViewItem 行= ListStep.Items.Add(步数名);
				行.SubItems.Add("停留"+(素材文件[37]*100).ToString()+"ms");
				
				临时步数[0+序号 * 16]= (byte)坐标表[i].X;
				临时步数[1+序号 * 16]= (byte)坐标表[i].Y;
				序号++;
			}
			back.Checked = true;  //转入原点
			总步数.Text = (节拍数*2).ToString();  //赋于步数表
			Array.Resize(ref 临时步数, (节拍数*2)*1024);//改变大小

			
			for (int 步号 = 0; 步号 < 素材文件[32]; 步号++)
			{
				序号=0;
				for (int 灯号 = 0; 灯号 < 素材文件[33]; 灯号++)
				{
				ByteCopy(素材文件, 1024 + 灯号 * 16 + 步号 * 1024, 临时步数, 步号 * 16, 16);
				}
			}
		}


		void 半径_TextChanged(object sender, EventArgs e)
		{

		}
		
		void 效果素材块_Click(object sender, EventArgs e)
		{

		}
		
		void 动作素材块_Click(object sender, EventArgs e) {
			
		}
		

		void label27_Click(object sender, EventArgs e)
		{
			
		}
		/// <summary>
		/// Leaving label27 restores the default cursor and hides seven guide controls.
		/// </summary>
		private void label27_MouseLeave(object sender, EventArgs e)
		{
			this.Cursor = Cursors.Default;
			动作线1.Visible = false;
			动作背景线1.Visible = false;
			音乐线1.Visible = false;
			音乐线2.Visible = false;
			动作线2.Visible = false;
			动作背景线2.Visible = false;
			yidong.Visible = false;
		}
	}
}
