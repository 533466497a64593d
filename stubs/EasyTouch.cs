// Stand-in for EasyTouch's gesture events: each handler is a public static delegate that touch input,
// here the host, raises with a Gesture.
public class Gesture
{
}

public class EasyTouch
{
    public delegate void GestureHandler(Gesture gesture);

    public static GestureHandler On_Cancel, On_Cancel2Fingers, On_TouchStart, On_TouchDown, On_TouchUp,
        On_SimpleTap, On_DoubleTap, On_LongTapStart, On_LongTap, On_LongTapEnd, On_DragStart, On_Drag,
        On_DragEnd, On_SwipeStart, On_Swipe, On_SwipeEnd, On_TouchStart2Fingers, On_TouchDown2Fingers,
        On_TouchUp2Fingers, On_SimpleTap2Fingers, On_DoubleTap2Fingers, On_LongTapStart2Fingers,
        On_LongTap2Fingers, On_LongTapEnd2Fingers, On_Twist, On_TwistEnd, On_PinchIn, On_PinchOut,
        On_PinchEnd, On_DragStart2Fingers, On_Drag2Fingers, On_DragEnd2Fingers, On_SwipeStart2Fingers,
        On_SwipeEnd2Fingers;

    public static void ClearEasyTouchHandler()
    {
        foreach (System.Reflection.FieldInfo handler in typeof(EasyTouch).GetFields())
            handler.SetValue(null, null);
    }
}
