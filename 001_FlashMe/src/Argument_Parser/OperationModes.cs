/*
 * Two operation modes, Normal and Expert, with Normal the default value 0.
 */
namespace FlashMe.Argument_Parser
{
    public enum OperationModes 
    { 
        Normal, 
        Expert 
    };
}
