/*
 * Splits a mixer control type into bit fields: the top four bits give the class (MASK), the next
 * four the subclass, and the next eight the units. Subclass names share the values 0 or 0x1000000,
 * because their meaning depends on the class. For example, 0x50030001 & MASK is 0x50000000, which
 * is FADER, and 0x50030001 & MIXERCONTROL_CT_UNITS_MASK is 0x30000, which is unsigned units.
 */
namespace TelbeTra.Util
{
    public enum MIXERCONTROL_CT_CLASS : uint
    {
        CUSTOM = 0,
        FADER = 0x50000000,
        LIST = 0x70000000,
        MASK = 0xf0000000,
        METER = 0x10000000,
        MIXERCONTROL_CT_SC_LIST_MULTIPLE = 0x1000000,
        MIXERCONTROL_CT_SC_LIST_SINGLE = 0,
        MIXERCONTROL_CT_SC_METER_POLLED = 0,
        MIXERCONTROL_CT_SC_SWITCH_BOOLEAN = 0,
        MIXERCONTROL_CT_SC_SWITCH_BUTTON = 0x1000000,
        MIXERCONTROL_CT_SC_TIME_MICROSECS = 0,
        MIXERCONTROL_CT_SC_TIME_MILLISECS = 0x1000000,
        MIXERCONTROL_CT_SUBCLASS_MASK = 0xf000000,
        MIXERCONTROL_CT_UNITS_BOOLEAN = 0x10000,
        MIXERCONTROL_CT_UNITS_CUSTOM = 0,
        MIXERCONTROL_CT_UNITS_DECIBELS = 0x40000,
        MIXERCONTROL_CT_UNITS_MASK = 0xff0000,
        MIXERCONTROL_CT_UNITS_PERCENT = 0x50000,
        MIXERCONTROL_CT_UNITS_SIGNED = 0x20000,
        MIXERCONTROL_CT_UNITS_UNSIGNED = 0x30000,
        NUMBER = 0x30000000,
        SLIDER = 0x40000000,
        SWITCH = 0x20000000,
        TIME = 0x60000000
    }
}
