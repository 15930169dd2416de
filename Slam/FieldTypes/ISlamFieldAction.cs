/*
 * Contract for an action run against a SLAM field, given a SlamFieldActionContext.
 */
namespace Slam.FieldTypes
{
    public interface ISlamFieldAction
    {
        void Run(SlamFieldActionContext context);
    }
}
