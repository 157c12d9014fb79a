// Stands in for the enums of the ViewPro report-preview ActiveX type library (VIEWPR32Lib).
// The report files name the same value under several spellings; each spelling they use is here.
namespace VIEWPR32Lib
{
    /// <summary>What AxViewPro.Action does: 0 nothing, 1 show the current page, 2 print the document.</summary>
    public enum enumAction
    {
        PV_ACTION_NONE = 0,
        VPR_PRN_CANCEL = 0,
        PR_SHOW = 1
    }

    public enum enumFontName
    {
        PV_FONT_ARRIAL = 0,
        Arial = 0,
        viewproFontArial = 0,
        PR_HELV = 0,
        enumByLeo = 0,
        VPR_COURIER_NEW = 1,
        pscCourierNew = 1,
        LetterGothicStd111BT = 1
    }

    /// <summary>Left: the text starts at x. Right: the text ends at x.</summary>
    public enum enumObjectAlign
    {
        VP_TOP_LEFT = 0,
        Left = 0,
        enumLeft = 0,
        VA_LEFT = 0,
        VPR_ALIGN_LEFT = 0,
        pscAlignLeft = 0,
        OBJEND = 0,
        viewproObjectAlignLeft = 0,
        VP_TOP_RIGHT = 1,
        enumRight = 1,
        VA_RIGHT = 1,
        VPR_ALIGN_RIGHT = 1,
        OBJBEST = 1,
        viewproObjectAlignRight = 1
    }

    public enum enumOrientation
    {
        ORIENT_PORTRAIT = 0,
        ORIENT_LANDSCAPE = 1
    }
}
