/*
 * ProcessBasicInformation is implicitly 0, while ProcessWow64Information is explicitly 26.
 */
namespace AlmeNia.OnAir.Library
{
    public enum PROCESSINFOCLASS
    {
        ProcessBasicInformation,
        ProcessWow64Information = 26
    }
}
