/*
 * Command that may merge with the previous undoable command; combined is meaningful only when true
 * returns.
 */
namespace IxleLia.Framework.UI.UndoRedo
{
   internal interface ICombinableCommand
   {
      bool TryCombine(IUndoableCommand previous, out IUndoableCommand combined);
   }
}
