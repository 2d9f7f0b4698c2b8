// Stand-in for the Office core types (Microsoft.Office.Core) that the PowerPoint interop uses:
// the tri-state flag and the auto shape types PowerpointManager tests for.
namespace Microsoft.Office.Core
{
    public enum MsoTriState
    {
        msoTrue = -1,
        msoFalse = 0,
    }

    public enum MsoAutoShapeType
    {
        msoShapeRectangle = 1,
        msoShapeOval = 9,
        msoShapeNotPrimitive = 138,
    }
}
