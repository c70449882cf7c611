/*
 * Exposes four static commands. Each read of a property builds a new DelegateCommand bound to its
 * matching Execute handler.
 */
#nullable disable
namespace Views;

public sealed partial class Commands2
{
    public static DelegateCommand FirstCommand => new DelegateCommand(ExecuteFirst);

    public static DelegateCommand SecondCommand => new DelegateCommand(ExecuteSecond);

    public static DelegateCommand ThirdCommand => new DelegateCommand(ExecuteThird);

    public static DelegateCommand FourthCommand => new DelegateCommand(ExecuteFourth);
}
