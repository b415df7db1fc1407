/*
 * Marks a method as one that animations call and records up to six animation names with it.
 * MeansImplicitUse tells JetBrains code analysis to treat the marked method as used even though no
 * code calls it. AttributeUsage limits the attribute to methods. Each constructor with fewer names
 * chains to the six-name one and passes null for the rest; the parameterless one leaves all six
 * null.
 */
using JetBrains.Annotations;

using System;

[MeansImplicitUse]
[AttributeUsage(AttributeTargets.Method)]
public sealed class CalledByAnimationAttribute : Attribute
{
    /// <summary>
    /// Only the constructors can set the name properties, so the names are fixed once the attribute
    /// is applied.
    /// </summary>
    public string AnimationName1   { get; private set; }
    public string AnimationName2   { get; private set; }
    public string AnimationName3   { get; private set; }
    public string AnimationName4   { get; private set; }
    public string AnimationName5   { get; private set; }
    public string AnimationName6   { get; private set; }
    
    public CalledByAnimationAttribute()
    {
        
    }

    /// <summary>
    /// One name, as in [CalledByAnimation("Jump")], gives AnimationName1 = "Jump" and leaves
    /// AnimationName2 through AnimationName6 null.
    /// </summary>
    public CalledByAnimationAttribute(string animationName): 
        this(animationName, null, null, null, null, null)
    {
            
    }
    
    public CalledByAnimationAttribute(string animationName1, string animationName2): 
        this(animationName1, animationName2, null, null, null, null)
    {
            
    }
    
    public CalledByAnimationAttribute(string animationName1, string animationName2, string animationName3): 
        this(animationName1, animationName2, animationName3, null, null, null)
    {
            
    }
    
    public CalledByAnimationAttribute(string animationName1, string animationName2, string animationName3, string animationName4): 
        this(animationName1, animationName2, animationName3, animationName4, null, null)
    {
            
    }
    
    public CalledByAnimationAttribute(string animationName1, string animationName2, string animationName3, string animationName4, string animationName5): 
        this(animationName1, animationName2, animationName3, animationName4, animationName5, null)
    {
            
    }
    
    public CalledByAnimationAttribute(string animationName1, string animationName2, string animationName3, string animationName4, string animationName5, string animationName6)
    {
        AnimationName1 = animationName1;
        AnimationName2 = animationName2;
        AnimationName3 = animationName3;
        AnimationName4 = animationName4;
        AnimationName5 = animationName5;
        AnimationName6 = animationName6;
    }
}
