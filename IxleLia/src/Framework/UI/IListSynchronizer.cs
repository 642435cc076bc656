/*
 * Contract to start and stop keeping two lists synchronised.
 */
namespace IxleLia.Framework.UI
{
   public interface IListSynchronizer
   {
      void StartSynchronizing();
      void StopSynchronizing();
   }
}
