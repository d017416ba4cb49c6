using TelroDex;

public class SetWorldBindingDataButton : SetBindingDataButton<World>
{
}
