using UnityEngine;


public static class InterceptionCourse {
    /// <summary>
    /// Returns the point where a pursuer moving at constant speed from pursuerStart meets a target
    /// moving at constant velocity. Returns null when no such meeting exists.
    /// </summary>
    public static Vector2? calculateInterceptionPoint(Vector2 targetPosition, Vector2 targetVelocity, Vector2 pursuerStart, float pursuersSpeed)
    {
        float targetX = targetPosition.x - pursuerStart.x;
        float targetY = targetPosition.y - pursuerStart.y;

        // With d as the target's offset from the pursuer, t solves (|v|² − s²)t² + 2(d·v)t + |d|²
        // = 0.
        float temp1 = (targetVelocity.x * targetVelocity.x) + (targetVelocity.y * targetVelocity.y) - (pursuersSpeed * pursuersSpeed);
        float temp2 = (targetX * targetVelocity.x) + (targetY * targetVelocity.y);
        float t;
        if (temp1 == 0.0f)
        { // this means the target is moving at the pursuer's speed
            // Equal speeds make the equation linear: t = −|d|² / (2 d·v). This is positive only
            // when the target is closing in.
            t = -((targetX * targetX) + (targetY * targetY)) / (2 * temp2);
        }
        else
        {
            float minusPHalf = -temp2 / temp1;
            // The p-q form gives t = −p/2 ± sqrt((p/2)² − q), where p = 2·temp2/temp1 and q =
            // |d|²/temp1.
            float discriminant = (minusPHalf * minusPHalf) - ((targetX * targetX) + (targetY * targetY)) / temp1;

            if (discriminant < 0)
            { // this means the target is moving too fast for the pursuer
                return null;
            }

            // Example: a still target at (10,0) and speed 2 give temp1 = −4, temp2 = 0 and
            // discriminant 25, so t = 5 and the point is (10,0).
            float root = Mathf.Sqrt(discriminant);
            float t1 = minusPHalf + root;
            float t2 = minusPHalf - root;
            float tMin = Mathf.Min(t1, t2);
            float tMax = Mathf.Max(t1, t2);
            // We want the smallest t that's > 0. If the smallest is <0, then take the larger one.
            t = tMin > 0.0f ? tMin : tMax;
        }

        if (t < 0)
        { //  this means that the intercept point is in the past
            return null;
        }
        
        return new Vector2(targetPosition.x + t * targetVelocity.x, targetPosition.y + t * targetVelocity.y);
    }
}
