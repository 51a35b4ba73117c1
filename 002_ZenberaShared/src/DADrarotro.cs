/*
 * Defines shared data shapes that have no behavior: enums naming styles, kinds and states for
 * schedule views, one class holding predecessor and successor details for a relationship, and
 * interfaces exposing timeline callout data and sectioned lists. Nothing here runs or keeps state.
 * The rules a maintainer must keep are the numeric values the enum members take, which fields may
 * be null, and the untyped members that callers must cast. Serializable enums persist as numbers,
 * so a member's position matters as much as its name.
 */
namespace Zenbera.Shared
{

    using System;
    using System.Runtime.CompilerServices;
    using Microsoft.FSharp.Core;
    using Drarotro;

    /// <summary>
    /// Members take implicit values in declaration order, PullToForced = 0 through NonCriticalCompletion = 10. Inserting or
    /// reordering members renumbers the later ones, which changes the meaning of any value already
    /// serialized or stored as an int.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public enum PushPullType : int
    {
        PullToForced,
        PushToForced,
        NonCriticalPull,
        NonCriticalForced,
        NonCriticalPush,
        Pull,
        PushToPull,
        NonCriticalPushToPull,
        NonCriticalPullToForced,
        NonCriticalPushToForced,
        NonCriticalCompletion
    }

    /// <summary>
    /// No constructor sets anything, so every field starts at its default: null for the strings and
    /// nullable dates, 0 for lag, and the default value of RelationshipType. AllowNullLiteral lets
    /// F# code assign and test null for this type, as C# code already can.
    /// </summary>
    [Serializable]
    [AllowNullLiteral]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public class ExternalRelationshipDetails
    {
        /// <summary>
        /// Fields are internal, so only code in this assembly reads or writes them directly.
        /// </summary>
        internal RelationshipType relationshipType;
        /// <summary>
        /// Stored as a double, so a lag can be fractional, such as 0.5, or negative.
        /// </summary>
        internal double lag;
        internal string externalProjectId;
        internal string predecessorId;
        internal string predecessorName;
        /// <summary>
        /// A null date means the value is absent, which is distinct from DateTime.MinValue. Readers
        /// must check HasValue before reading Value, which throws on null.
        /// </summary>
        internal DateTime? predecessorStart;
        internal DateTime? predecessorFinish;
        internal DateTime? predecessorDataDate;
        /// <summary>
        /// The successor fields mirror the predecessor fields one for one: id, name, start, finish
        /// and data date.
        /// </summary>
        internal string successorId;
        internal string successorName;
        internal DateTime? successorStart;
        internal DateTime? successorFinish;
        internal DateTime? successorDataDate;
    }

    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public enum TimelineEventDurationType : int
    {
        /// <summary>
        /// Instantaneous is 0, so an uninitialized TimelineEventDurationType reads as
        /// Instantaneous.
        /// </summary>
        Instantaneous,
        ExactDay,
        PartialDay,
        ExactWeek,
        PartialWeek,
        Interval
    }

    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public enum CalendarDiffShiftLabelType : byte
    {
        normal,
        added,
        removed
    }


    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public enum ActivityEventType : byte
    {
        Delay,
        Acceleration,
        Execution,
        OutOfSequenceExecution,
        TimelineStartConstraint,
        TimelineFinishConstraint,
        InterruptionStart,
        InterruptionFinish,
        ActivityActual
    }

    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public enum ActivityEventCriticality : byte
    {
        /// <summary>
        /// Values rise from NonCritical 0 through Recovery 1 to Critical 2, so numeric comparisons
        /// such as c &gt; NonCritical follow this order.
        /// </summary>
        NonCritical,
        Recovery,
        Critical
    }

    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public enum EdgeStyle : byte
    {
        Normal,
        Dotted,
        XRay,
        Added,
        Highlighted,
        DottedHighlighted
    }

    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public enum VertexStyle : byte
    {
        Plain,
        LargeHole,
        SmallHole,
        Extra,
        XRay
    }

    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public enum GeometrySubannotationIcon : byte
    {
        None,
        Plus,
        Minus
    }

    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public enum VertexShape : byte
    {
        Circle,
        Diamond,
        Capsule,
        Box
    }

    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public enum PathImpactType : int
    {
        /// <summary>
        /// NonImpactful is 0 and is the default; the other five members take 1 through 5 in
        /// declaration order.
        /// </summary>
        NonImpactful,
        ImpactfulDelayCritPath,
        ImpactfulDelayBfCritPath,
        NonImpactfulDelayCritPath,
        ImpactfulRecoveryCritPath,
        ImpactfulRecoveryBfCritPath
    }


    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public enum ArrowStyle : byte
    {
        Gray,
        Red,
        Blue,
        Gold,
        Purple,
        Inactive
    }

    /// <summary>
    /// DelayBlankPossiblyImpactful is 0, so default(ArrowImpactType) means no impact rather than an unknown one.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public enum ArrowImpactType : int
    {
        DelayBlankPossiblyImpactful,
        DelayPossiblyImpactful,
        DelayImpactful,
        DelayBfImpactful,
        DelayNonImpactful,
        RecoveryPossiblyImpactful,
        RecoveryImpactful,
        RecoveryBfImpactful,
        RecoveryNonImpactful
    }

    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public enum ColorScheme : byte
    {
        NormalColors,
        AlternateColors
    }

    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public enum ArrowAlignment : byte
    {
        Top,
        Center,
        Bottom
    }

    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public enum ArrowClickType : int
    {
        Primary,
        Right,
        Middle
    }

    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public enum OverlayEdgeStyle : byte
    {
        NoPredEdge,
        VeryLight,
        Light,
        Medium,
        Dark,
        MediumDotted,
        DarkDotted,
        RedDashed,
        Highlighted,
        HighlightedDotted
    }

    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public enum OverlayNodeGlowStyle : byte
    {
        NoGlow,
        Medium,
        Dark
    }

    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public enum LinkStyle2 : byte
    {
        /// <summary>
        /// Numbering starts at 1, so default(LinkStyle2) is 0, which matches no member and formats
        /// as the text "0".
        /// </summary>
        Dotted = 1,
        Solid = 2,
        DarkSolid = 3
    }

    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public enum LinkStyle : byte
    {
        InactiveDotted,
        Dotted,
        Light,
        Dark
    }

    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public enum BarType : byte
    {
        Bar,
        /// <summary>
        /// LeftDiamond takes 1 implicitly, the explicit RightDiamond = 1 gives it that same value,
        /// and SummaryBar follows at 2.
        /// </summary>
        LeftDiamond,
        /// <summary>
        /// Because LeftDiamond and RightDiamond are equal, == treats them as the same value, a
        /// switch cannot use both as case labels, and converting 1 to text may return either name.
        /// </summary>
        RightDiamond = 1,
        SummaryBar
    }

    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public enum BarShade : byte
    {
        Light,
        Medium,
        Dark
    }

    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public enum RowType : byte
    {
        Normal,
        Inactive,
        LaneOnly
    }

    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public enum ActivityHistogramsTableColumnKind : int
    {
        ID,
        ActivityName,
        ControlLine,
        Series,
        Sum
    }

    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public enum GanttColumnKind : int
    {
        /// <summary>
        /// Members are numbered 0 through 15 in order, so Id is the default column kind and
        /// inserting a member shifts every later value.
        /// </summary>
        Id,
        Title,
        RemainingDuration,
        EarlyStart,
        EarlyFinish,
        LateStart,
        LateFinish,
        TotalStartFloat,
        TotalFinishFloat,
        TotalFloat,
        Start,
        Finish,
        BarChart,
        Description,
        Duration,
        OriginalDuration
    }

    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public enum MoveCurrentInstantUnit : int
    {
        Primary,
        Secondary,
        Tertiary
    }

    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public enum TextFragmentEmphasis : int
    {
        /// <summary>
        /// DeEmphasized is 0 and Plain is 1, so a default TextFragmentEmphasis is DeEmphasized, not
        /// Plain.
        /// </summary>
        DeEmphasized,
        Plain,
        Emphasized,
        added,
        removed
    }

    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public interface ITimelineNodeDetails
    {
        /// <summary>
        /// ValueOption is a struct, so absent data is ValueNone rather than null. Callers test
        /// IsSome or match on ValueSome before reading Value.
        /// </summary>
        FSharpValueOption<GeometryCalloutData> CalloutData { get; }
    }

    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public interface IListSource
    {
        Guid Id { get; }
        /// <summary>
        /// Sections is read-only through this interface, so consumers can index and count it but
        /// cannot add or remove sections.
        /// </summary>
        System.Collections.Generic.IReadOnlyList<IListSection> Sections { get; }
    }

    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public interface IListSection
    {
        /// <summary>
        /// SectionItem is typed as object, so consumers must cast it to whatever type the
        /// implementing source stored.
        /// </summary>
        object SectionItem { get; }
        /// <summary>
        /// IList is non-generic, so elements arrive as object, value types among them are boxed,
        /// and each must be cast before use.
        /// </summary>
        System.Collections.IList Elements { get; }
    }

}
