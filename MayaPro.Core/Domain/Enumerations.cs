/*
 * Enumerations used across the domain for relations, leap-day modes, calendar systems and February
 * 29 handling.
 */
namespace MayaPro.Core.Domain;

public enum ColorRelation { Same, Complement, Adjacent }
/// <summary>
/// Members carry implicit integer values from zero in declared order, so reordering changes stored
/// or compared numbers.
/// </summary>
public enum KinRelation { SameKin, Antipode, Occult, Guide, Analog, SameSeal, SameTone, ComplementTone, SameColor, SameWavespell, None }
public enum LeapMode { JpStandard, DreamspellStrict }
public enum MayaSystem { Dreamspell, ClassicalGmt }
public enum ToneRelation { Same, Complement, Other }
public enum Feb29Policy { Feb28, Mar01 }
