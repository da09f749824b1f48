/*
 * Tutorial step kinds, valued 0 for BlackBars through 8 for EndTutorial.
 */
namespace Assets.Scripts.Tutorial.Data
{
    public enum Actions
    {
        BlackBars,
        UnBlackBars,
        Freeze,
        Unfreeze,
        ShowText,
        SetText,
        DestroyObject,
        SetActive,
        EndTutorial
    }
}
