/*
 * Shows a memory range as a grid of MemoryBlockControl cells, rowBlockCount to a row, with a label
 * per row giving that row's byte count. Setting StartAddress, EndAddress, BlockSize or
 * RowBlockCount rebuilds the grid and lays it out again, with each cell starting at zero bytes.
 * Setting Addresses then counts each address into the cell that holds it, totals the rows and sets
 * tooltips, so it must come after the grid exists. ChangeState recolors cells in address order to
 * show progress, and a resize only repositions the existing cells.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Utility;

namespace FlashMe.User_Interface
{
    public class MemoryBlockLayoutControl : UserControl
    {
        #region Constants

        private const Int32 MIN_MARGIN = 5;
        private const Int32 LABEL_WIDTH = 80;

        #endregion


        #region Variable declarations

        private uint startAddress = 0x00;
        private uint endAddress = 0x00;
        private uint[] addresses = null;
        private Int32 blockSize = 0;
        private Int32 rowBlockCount = 0;
        private Font textFont = null;
        private MemoryBlockControl[] memoryBlockControls = null;
        private Label[] memorySizeLabels = null;
        private ToolTip toolTip = null;

        #endregion


        #region Public properties

        public uint StartAddress {
            get { return startAddress; }
            set { startAddress = value; CreateControls(); PositionAndSizeControls(); }
        }
        public uint EndAddress {
            get { return endAddress; }
            set { endAddress = value; CreateControls(); PositionAndSizeControls(); }
        }
        public uint[] Addresses {
            get { return addresses; }
            set { addresses = value; SetupControls(); }
        }
        public Int32 BlockSize {
            get { return blockSize; }
            set { blockSize = value; CreateControls(); PositionAndSizeControls(); }
        }
        public Int32 RowBlockCount {
            get { return rowBlockCount; }
            set { rowBlockCount = value; CreateControls(); PositionAndSizeControls(); }
        }

        #endregion


        #region Control creation and initialization

        private void CreateControls()
        {
            // Unless start is below end and both block size and row length are positive, the grid
            // is left as it was. This also happens for each setter called before the others have
            // values.
            if (startAddress >= endAddress)
                return;
            if (blockSize < 1)
                return;
            if (rowBlockCount < 1)
                return;

            //Calculate the number of blocks and the number of rows
            Int32 blockCount = (Int32)Math.Ceiling(1.0 * (endAddress - startAddress) / blockSize);
            // Example: start 0, end 4096 and blockSize 1024 give ceil(4096/1024) = 4 blocks. With
            // rowBlockCount 3 that makes ceil(4/3) = 2 rows, the second holding a single block.
            Int32 rowCount = (Int32)Math.Ceiling(1.0 * blockCount / rowBlockCount);

            //Allocate space for the block controls
            memoryBlockControls = new MemoryBlockControl[blockCount];
            memorySizeLabels = new Label[rowCount];

            // Removes the previous grid's cells and labels so that only the new set is laid out,
            // and disposes them, since removing a control does not free its window handle.
            Control[] oldControls = new Control[this.Controls.Count];
            this.Controls.CopyTo(oldControls, 0);
            this.Controls.Clear();
            foreach (Control oldControl in oldControls)
                oldControl.Dispose();

            //Create the various block controls
            for (Int32 index = 0; index < blockCount; index++)
            {
                memoryBlockControls[index] = new MemoryBlockControl();
                // Cells cover consecutive blockSize ranges from startAddress, so in the example
                // block 1 spans 1024 to 2047. The last cell can reach past endAddress: with end
                // 4000, block 3 still spans 3072 to 4095.
                memoryBlockControls[index].StartAddress = (uint)(startAddress + index * blockSize);
                memoryBlockControls[index].EndAddress = (uint)(startAddress + index * blockSize + blockSize - 1);
                // Setting Parent adds the cell to this control's Controls, where the next rebuild
                // finds and disposes it.
                memoryBlockControls[index].Parent = this;
            }

            //Create the various labels
            for (Int32 index = 0; index < rowCount; index++)
            {
                memorySizeLabels[index] = new Label();
                memorySizeLabels[index].Parent = this;
            }
        }

        /// <summary>
        /// Returns until a grid exists, and while the fields are ones CreateControls rejects, as
        /// the grid it kept was not built from them. LABEL_WIDTH is reserved on the right, and
        /// MIN_MARGIN spacing goes before, between and after the cells in both directions.
        /// </summary>
        private void PositionAndSizeControls()
        {
            if (memoryBlockControls == null || startAddress >= endAddress || blockSize < 1 || rowBlockCount < 1)
                return;

            Int32 blockCount = (Int32)Math.Ceiling(1.0 * (endAddress - startAddress) / blockSize);
            Int32 rowCount = (Int32)Math.Ceiling(1.0 * blockCount / rowBlockCount);
            Rectangle labelsRectangle = new Rectangle(this.ClientRectangle.Right - LABEL_WIDTH, this.ClientRectangle.Top, LABEL_WIDTH, this.ClientRectangle.Height);
            Rectangle blockRectangle = new Rectangle(this.ClientRectangle.Left, this.ClientRectangle.Top, this.ClientRectangle.Width - LABEL_WIDTH, this.ClientRectangle.Height);
            // The area left of the label column is shared out after rowBlockCount + 1 margins. A
            // 480-pixel client gives a 400-pixel block area and, with 3 cells per row, (400 - 20)
            // / 3 = 126 pixels per cell.
            Int32 blockWidth = (blockRectangle.Width - ((rowBlockCount + 1) * MIN_MARGIN)) / rowBlockCount;
            Int32 blockHeight = (blockRectangle.Height - ((rowCount + 1) * MIN_MARGIN)) / rowCount;
            Int32 blockRow = 0;
            Int32 blockCol = 0;

            for (Int32 index = 0; index < memoryBlockControls.Length; index++)
            {
                // Cells wrap to the next row after rowBlockCount columns, in the same index order
                // that SetupControls uses to total the rows.
                if (blockCol == rowBlockCount)
                {
                    blockRow++;
                    blockCol = 0;
                }

                // Column c starts at MIN_MARGIN + c × (MIN_MARGIN + blockWidth), so in the example
                // the second column starts at 5 + 131 = 136.
                memoryBlockControls[index].Bounds = new Rectangle(blockRectangle.Left + MIN_MARGIN + blockCol * MIN_MARGIN + blockCol * blockWidth, blockRectangle.Top + MIN_MARGIN + blockRow * MIN_MARGIN + blockRow * blockHeight, blockWidth, blockHeight);
                blockCol++;
            }

            for (Int32 index = 0; index < memorySizeLabels.Length; index++)
            {
                memorySizeLabels[index].Bounds = new Rectangle(labelsRectangle.Left + MIN_MARGIN, labelsRectangle.Top + MIN_MARGIN + index * MIN_MARGIN + index * blockHeight, labelsRectangle.Width - (2 * MIN_MARGIN), blockHeight);

                using(Font font=new Font("Times New Roman", 12.0f, FontStyle.Regular))
                {
                    Graphics graphics = this.CreateGraphics();
                    // The font that FontMatch.GetBestMatch returns for the sample text and this
                    // label's size is stored in textFont, and the label then takes it as its own
                    // font.
                    textFont = FontMatch.GetBestMatch(graphics, font, "XXXXXXX", memorySizeLabels[index].Size);
                    graphics.Dispose();
                }

                // A label's own font from the previous pass is disposed; an inherited one is not.
                Font oldFont = memorySizeLabels[index].Font;
                memorySizeLabels[index].Font = textFont;
                if (oldFont != this.Font)
                    oldFont.Dispose();
            }
        }

        private void SetToolTip()
        {
            // This runs from SetupControls after the counts are set, so each tooltip shows the
            // cell's range and its final byte count.
            for (Int32 index = 0; index < memoryBlockControls.Length; index++)
            {
                MemoryBlockControl memoryBlockControl = memoryBlockControls[index];
                toolTip.SetToolTip(memoryBlockControl, "Start Address = " + memoryBlockControl.StartAddress.ToString() + Environment.NewLine +
                                                       "End address = " + memoryBlockControl.EndAddress.ToString() + Environment.NewLine +
                                                       "Number of bytes = " + memoryBlockControl.NumberOfBytes.ToString());
            }
        }

        private void SetupControls()
        {
            //Take number of bytes for each address and apply to the proper memory block
            for (Int32 index = 0; index < addresses.Length; index++)
            {
                // A linear search gives each address to the first cell whose range contains it; an
                // address outside every cell is not counted.
                for (Int32 blockIndex = 0; blockIndex < memoryBlockControls.Length; blockIndex++)
                {
                    if (addresses[index] >= memoryBlockControls[blockIndex].StartAddress && addresses[index] <= memoryBlockControls[blockIndex].EndAddress)
                    {
                        Int32 value = memoryBlockControls[blockIndex].NumberOfBytes;
                        value += 1;
                        memoryBlockControls[blockIndex].NumberOfBytes = value;
                        break;
                    }
                }
            }

            //Sum up memory blocks grouped by placement on screen
            Int32 bytesInRow = 0;
            Int32 blockRow = 0;
            for (Int32 index = 0; index < memoryBlockControls.Length; index++)
            {
                bytesInRow += memoryBlockControls[index].NumberOfBytes;

                // A row closes after every rowBlockCount cells or at the last cell. With 4 cells
                // and 3 per row, the labels get the sum of cells 0–2 and the count of cell 3.
                if ((index + 1) % rowBlockCount == 0 || index == memoryBlockControls.Length - 1)
                {
                    memorySizeLabels[blockRow].Text = bytesInRow.ToString();
                    bytesInRow = 0;
                    blockRow++;
                }
            }

            //Set up tooltip
            SetToolTip();
        }

        public void ChangeState(MemoryBlockStates state, Double percent)
        {
            // Example: 1000 addresses at 25 percent require 250 bytes. With cells of 100 bytes
            // each, the first three are marked (running totals before them are 0, 100 and 200),
            // and the loop stops at the fourth, whose total of 300 has reached 250. Empty cells
            // add nothing and keep their state.
            Int32 bytesRequired = (Int32)Math.Ceiling(addresses.Length * percent / 100);
            Int32 bytesUsed = 0;

            for (Int32 index = 0; index < memoryBlockControls.Length; index++)
            {
                if (bytesUsed >= bytesRequired)
                    break;

                bytesUsed += memoryBlockControls[index].NumberOfBytes;
                if (memoryBlockControls[index].NumberOfBytes != 0)
                    memoryBlockControls[index].MemoryBlockState = state;
            }
        }

        #endregion


        #region Event Handling

        protected override void OnResize(EventArgs e) {
            base.OnResize(e);
            // Resizing only lays out the existing cells and labels again; no cells are recreated.
            PositionAndSizeControls();
        }

        #endregion


        #region Initialization

        private void Initialize()
		{
			// At construction every field is zero or null, so these two calls return without
			// building anything. The grid appears once its properties are set.
			CreateControls();
			PositionAndSizeControls();

			//Setup tooltip
			toolTip = new ToolTip();
			toolTip.AutoPopDelay = 5000;
			toolTip.InitialDelay = 500;
			toolTip.ReshowDelay = 500;
			toolTip.ShowAlways = true;
		}

        public MemoryBlockLayoutControl() {
            Initialize();
        }
        #endregion
    }
}
