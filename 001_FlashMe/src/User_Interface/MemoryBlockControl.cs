/*
 * Paints one cell of the memory map as a rectangle filled with the color of its current state and
 * framed by a one-pixel black border. MemoryBlockLayoutControl sets the cell's address range and
 * byte count and reads them back for tooltips, row totals and progress; they do not affect
 * painting. Every property setter invalidates the control, so the next paint uses the new value.
 */
using System;
using System.Drawing;
using System.Windows.Forms;


namespace FlashMe.User_Interface
{
   public class MemoryBlockControl : Control
   {
      #region Variable declarations

      private uint startAddress = 0;
      private uint endAddress = 0;
      private Int32 numberOfBytes = new Int32();
      private MemoryBlockStates memoryBlockState = new MemoryBlockStates();
      private Color usedColor = new Color();
      private Color freeColor = new Color();
      private Color erasedColor = new Color();
      private Color programmedColor = new Color();

      #endregion


      #region Public Properties

      public uint StartAddress {
         get { return startAddress; }
         set { startAddress = value; this.Invalidate(); }
      }
      public uint EndAddress {
         get { return endAddress; }
         set { endAddress = value; this.Invalidate(); }
      }
      public Int32 NumberOfBytes {
         get { return numberOfBytes; }
         set { numberOfBytes = value; this.Invalidate(); }
      }
      public MemoryBlockStates MemoryBlockState {
         get { return memoryBlockState; }
         // An unchanged value returns before Invalidate, so repeated ChangeState calls with the
         // same state cause no repaint.
         set { if(value == memoryBlockState) return; memoryBlockState = value; this.Invalidate(); }
      }
      public Color UsedColor {
         get { return usedColor; }
         set { usedColor = value; this.Invalidate(); }
      }
      public Color FreeColor {
         get { return freeColor; }
         set { freeColor = value; this.Invalidate(); }
      }
      public Color ErasedColor {
         get { return erasedColor; }
         set { erasedColor = value; this.Invalidate(); }
      }
      public Color ProgrammedColor {
         get { return programmedColor; }
         set { programmedColor = value; this.Invalidate(); }
      }

      #endregion


      #region Internal Mechanics

      private Color GetColor(MemoryBlockStates state) {
         // Any state not listed below is drawn dark gray.
         Color color = Color.DarkGray;

         switch(state) {
            case MemoryBlockStates.Erased:
               color = erasedColor;
               break;
            case MemoryBlockStates.Free:
               color = freeColor;
               break;
            case MemoryBlockStates.Programmed:
               color = programmedColor;
               break;
            case MemoryBlockStates.Used:
               color = usedColor;
               break;                       
         }

         return color;
      }

      #endregion


      #region Event Handling

      protected override void OnResize(EventArgs e) {
         base.OnResize(e);
         this.Invalidate();
      }

      /// <summary>
      /// Leaving this empty skips the default background erase; OnPaint clears and fills the whole
      /// client area itself.
      /// </summary>
      protected override void OnPaintBackground(PaintEventArgs pevent) {
		//Do nothing because we want no background at all
      }

      protected override void OnPaint(PaintEventArgs e) {
         base.OnPaint(e);

         System.Drawing.Graphics graphics = e.Graphics;

         graphics.Clear(base.BackColor);

         using(Brush backgroundBrush = new SolidBrush(GetColor(memoryBlockState))) {
            graphics.FillRectangle(backgroundBrush, this.ClientRectangle);

            using(Pen blackPen = new Pen(Color.Black, 1.0f)) {
               // Width and height are reduced by one because DrawRectangle with a 1-pixel pen
               // covers one pixel beyond the given size, which would push the right and bottom
               // edges outside the client area.
               graphics.DrawRectangle(blackPen, new Rectangle(this.ClientRectangle.X, this.ClientRectangle.Y, this.ClientRectangle.Width - 1, this.ClientRectangle.Height - 1));
            }
         }
      }

      #endregion


      #region Initialization

      /// <summary>
      /// Every cell starts as Free with zero bytes; these values replace the field initializers.
      /// </summary>
      private void Initialize() {
         startAddress = 0;
         endAddress = 0;
         numberOfBytes = 0;
         memoryBlockState = MemoryBlockStates.Free;

         usedColor = Color.LightBlue;
         freeColor = Color.DarkGray;
         erasedColor = Color.Orange;
         programmedColor = Color.Green;
      }

      public MemoryBlockControl() {
         Initialize();
      }

      #endregion
   }
}
