/*
 * Easing curves that map a progress value x, expected from 0 to 1, to an eased value. Each
 * subclass keeps its formula in a static Eval and forwards Evaluate to it, so a curve can be
 * chosen as an instance or called directly.
 */
using Godot;

public abstract class Easing {
  public abstract float Evaluate(float x);
}

public class EaseInQuad : Easing {
  public override float Evaluate(float x) {
    return Eval(x);
  }

  public static float Eval(float x) {
    return x * x;
  }
}

public class EaseInQuint : Easing {
  public static float Eval(float x) {
    return x * x * x * x * x;
  }

  public override float Evaluate(float x) {
    return Eval(x);
  }
}

public class EaseInBack : Easing {
  public static float Eval(float x) {
    // Gives 0 at x = 0 and 1 at x = 1 (2.70158 - 1.70158), but dips below 0 in between: x = 0.5
    // gives about -0.088.
    return 2.70158f * x * x * x - 1.70158f * x * x;
  }

  public override float Evaluate(float x) {
    return Eval(x);
  }
}

public class EaseInCubic : Easing {
  public override float Evaluate(float x) {
    return Eval(x);
  }

  public static float Eval(float x) {
    return x * x * x;
  }
}

public class EaseInOutSine : Easing {
  public override float Evaluate(float x) {
    return Eval(x);
  }

  public static float Eval(float x) {
    return -(Mathf.Cos(Mathf.Pi * x) - 1) / 2;
  }
}

public class EaseInOutBack : Easing {
  public override float Evaluate(float x) {
    return Eval(x);
  }

  public static float Eval(float x) {
    // The two branches meet at x = 0.5, where both give 0.5.
    return x < 0.5
      ? Mathf.Pow(2 * x, 2) * ((7.189819f * x) - 2.5949094f) / 2
      : (Mathf.Pow((2 * x) - 2, 2) * ((3.5949094f * ((x * 2) - 2)) + 2.5949094f) + 2) / 2;
  }
}

public class EaseOutQuad : Easing {
  public override float Evaluate(float x) {
    return Eval(x);
  }

  public static float Eval(float x) {
    // Mirror of EaseInQuad: x = 0.5 gives 1 - 0.25 = 0.75.
    return 1 - ((1 - x) * (1 - x));
  }
}
