/*
 * Carries one change for one object: the kind of operation, its untyped payload and the object's
 * ID, all set together by the constructor.
 */
namespace Lanteno.Rummage.Business
{
    class MultiThreadObjectChangesTransfer
    {
        public int ObjectID { get; set; }
        public FileImportDBOperationEnum MainFieldChangeType;
        public object MainFieldChangeData;
        public MultiThreadObjectChangesTransfer(FileImportDBOperationEnum change, object changeInfo, int objectID)
        {
            ObjectID = objectID;
            MainFieldChangeType = change;
            MainFieldChangeData = changeInfo;
        }
    }
}
