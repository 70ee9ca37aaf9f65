/// <summary>
/// Holds one mutable int in a class, shared by reference.
/// </summary>
class __boxed_System_Int32
{
    public int value;
}
