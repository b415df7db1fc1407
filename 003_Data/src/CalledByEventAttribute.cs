/*
 * Marks a method as called by events and records up to six event names with it, with the same
 * constructor chaining as the animation attribute. MeansImplicitUse keeps JetBrains analysis from
 * flagging the method as unused, and AttributeUsage allows the attribute only on methods.
 */
using JetBrains.Annotations;

using System;

[MeansImplicitUse]
[AttributeUsage(AttributeTargets.Method)]
public sealed class CalledByEventAttribute : Attribute
{
    /// <summary>
    /// Only a constructor can set these names, and slots that no constructor argument fills stay
    /// null.
    /// </summary>
    public string EventName1   { get; private set; }
    public string EventName2   { get; private set; }
    public string EventName3   { get; private set; }
    public string EventName4   { get; private set; }
    public string EventName5   { get; private set; }
    public string EventName6   { get; private set; }
    
    public CalledByEventAttribute()
    {
        
    }

    public CalledByEventAttribute(string eventName): 
        this(eventName, null, null, null, null, null)
    {
            
    }
    
    public CalledByEventAttribute(string eventName1, string eventName2): 
        this(eventName1, eventName2, null, null, null, null)
    {
            
    }
    
    public CalledByEventAttribute(string eventName1, string eventName2, string eventName3): 
        this(eventName1, eventName2, eventName3, null, null, null)
    {
            
    }
    
    public CalledByEventAttribute(string eventName1, string eventName2, string eventName3, string eventName4): 
        this(eventName1, eventName2, eventName3, eventName4, null, null)
    {
            
    }
    
    public CalledByEventAttribute(string eventName1, string eventName2, string eventName3, string eventName4, string eventName5): 
        this(eventName1, eventName2, eventName3, eventName4, eventName5, null)
    {
            
    }
    
    /// <summary>
    /// Each shorter constructor ends here and passes null for every name it lacks, so the names
    /// fill from left to right; two names leave EventName3 through EventName6 null.
    /// </summary>
    public CalledByEventAttribute(string eventName1, string eventName2, string eventName3, string eventName4, string eventName5, string eventName6)
    {
        EventName1 = eventName1;
        EventName2 = eventName2;
        EventName3 = eventName3;
        EventName4 = eventName4;
        EventName5 = eventName5;
        EventName6 = eventName6;
    }
}
