namespace KotlinModels
{
    /// <summary>
    /// A calendar value of the native core, handed back and forth through the RenvaTia callbacks.
    /// The managed side only passes it on and reads none of its members.
    /// </summary>
    public class TTCalendar
    {
    }
}
