/*
 * Declares a settable changed flag with methods to set and restore a rollback point.
 */
namespace MivaDex.PrinterUtility
{
	#region Change Requested Functionality
	internal interface IChangeTracker
	{
		bool IsChanged { get; set; }
		void SetRollbackPoint();
		void Rollback();
	}
	#endregion
}
