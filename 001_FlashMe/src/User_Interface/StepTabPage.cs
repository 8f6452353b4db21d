/*
 * Builds one step page in code. It holds a description label at the top, an instructions text box
 * inside a group box, and a MemoryBlockLayoutControl inside a memory map group box. The child
 * controls are created as field initializers and exposed through read-only properties, so callers
 * fill in the text and memory map without replacing the controls.
 */
using System.Windows.Forms;
using System.Drawing;

namespace FlashMe.User_Interface
{
   public class StepTabPage:TabPage
   {
      #region Variable declarations

      private Label stepDescriptionLabel=new Label();
      private GroupBox instructionsGroupBox=new GroupBox();
      private TextBox instructionsTextBox=new TextBox();
      private GroupBox memoryMapGroupBox=new GroupBox();
      private MemoryBlockLayoutControl memoryBlockLayoutControl=new MemoryBlockLayoutControl();

      #endregion


      #region Public Properties

      public Label StepDescriptionLabel{
         get{return stepDescriptionLabel;}
      }
      public TextBox InstructionsTextBox{
         get{return instructionsTextBox;}
      }
      public MemoryBlockLayoutControl MemoryBlockLayoutControl{
         get{return memoryBlockLayoutControl;}
      }

      #endregion


      #region Control Initialization

      private void InitializeControls(){
         // Layout is suspended while the children are added and sized; ResumeLayout(false) later
         // resumes it without forcing an immediate layout pass.
         this.SuspendLayout();

         this.Size=new Size(771,419);

         //Setup stepName label
         stepDescriptionLabel.AutoSize=true;
         stepDescriptionLabel.Font=new Font("Microsoft Sans Serif",14.25F,FontStyle.Regular,GraphicsUnit.Point,((System.Byte)(238)));
         stepDescriptionLabel.Location=new Point(7,7);
         stepDescriptionLabel.Name="stepNameLabel";
         stepDescriptionLabel.Size=new Size(165,24);
         stepDescriptionLabel.TabIndex=0;
         stepDescriptionLabel.Text="";
         // Setting Parent adds each child to its container's Controls; without it the control
         // would not be shown.
         stepDescriptionLabel.Parent=this;  

         //Setup instructions groupbox
         instructionsGroupBox.Anchor=AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
         // Anchored to the top, left and right, the instructions box stretches in width with the
         // page but keeps its height.
         instructionsGroupBox.Location=new Point(6,34);
         instructionsGroupBox.Name="instructionsGroupBox";
         instructionsGroupBox.Size=new Size(759,153);
         instructionsGroupBox.TabIndex=0;
         instructionsGroupBox.TabStop=false;
         instructionsGroupBox.Text="Instructions";
         instructionsGroupBox.Parent=this;

         //Setup instructions textbox
         instructionsTextBox.Dock=DockStyle.Fill;
         instructionsTextBox.Font=new Font("Microsoft Sans Serif",12F,FontStyle.Regular,GraphicsUnit.Point,((System.Byte)(238)));
         // Dock Fill makes the text box take the group box's whole client area, so docking
         // overrides the Location and Size given here.
         instructionsTextBox.Location=new Point(7,20);
         instructionsTextBox.Multiline=true;
         instructionsTextBox.Name="instrunctionsTextBox";
         instructionsTextBox.ScrollBars=ScrollBars.Vertical;
         instructionsTextBox.Size=new Size(746,127);
         instructionsTextBox.TabIndex=1;
         instructionsTextBox.Parent=instructionsGroupBox;

         //Setup memory map groupbox
         memoryMapGroupBox.Anchor=AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
         // Anchored on all four sides, the memory map box grows with the page in both directions.
         memoryMapGroupBox.Location=new Point(6,193);
         memoryMapGroupBox.Name="memoryMapGroupBox";
         memoryMapGroupBox.Size=new Size(758,220);
         memoryMapGroupBox.TabIndex=2;
         memoryMapGroupBox.TabStop=false;
         memoryMapGroupBox.Parent=this;
         memoryMapGroupBox.Text="Memory map";

         //Setup memory block layout control
         memoryBlockLayoutControl.Dock=DockStyle.Fill;
         // Docked to fill, the layout control is resized with its group box, and each resize runs
         // its OnResize, which lays out the grid again.
         memoryBlockLayoutControl.Location=new Point(7,20);
         memoryBlockLayoutControl.Name="memoryBlockLayoutControl";
         memoryBlockLayoutControl.Size=new Size(746,194);
         memoryBlockLayoutControl.TabIndex=3;
         memoryBlockLayoutControl.Parent=memoryMapGroupBox;

         this.ResumeLayout(false);
      }

      #endregion


      #region Initialization

      private void Initialize(){
         InitializeControls();
      }

      public StepTabPage(){
         Initialize();
      }

      #endregion
   }
}
