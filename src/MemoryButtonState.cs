/// <summary>
/// Look of a memory cell; <see cref="MemoryButtonController"/> shows each as an emission colour.
/// </summary>
public enum MemoryButtonState
{
    Idle,
    Wrong,
    Correct,
    Pressed,
}
