/*
 * Numeric result codes for the imposition run, where 0 means no error and any other value is an
 * error. The last four members are aliases that share earlier codes' values.
 */
namespace Beldevo.Brabetra.JTP.SimpleJTP.Impose
{
    //0-正确，其余为错误
    public enum ErrorCode
    {
        NoError =  0,
        ReadTplFail = 1,
        PartNameNotMatch = 2,
        PartNameNotFoundInRes = 3,
        PartNameNotFoundInTemplate = 4,
        TemplateNumError = 5,
        Mix_Impo = 6,
        Mark_Lost = 7,
        Mix_Mark = 8,
        PageNumTooLittle =9,
        MergePdfFail=10,
        Aborted = 11,
        UnKnownError =99,
        // The names the booklet imposition gives these codes.
        TemplateError = ReadTplFail,
        NotSameAndBlank = TemplateNumError,
        AnyPDFing = MergePdfFail,
        Anyways = UnKnownError
    }
}
