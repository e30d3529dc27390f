/*
 * Service contracts: a master-data provider of seals, tones, castles, wavespells and gap kins;
 * calculators that turn dates or numbers into kins, relations, year kins, classical dates and
 * oracles; and an engine exposing profiles, compatibility, daily kins and monthly waves.
 */
using MayaPro.Core.Domain;
using MayaPro.Core.RulesetsContract;

namespace MayaPro.Core.Services;

public interface IMayaMasterProvider
{
    IReadOnlyList<Seal> Seals { get; }
    IReadOnlyList<Tone> Tones { get; }
    IReadOnlyList<Castle> Castles { get; }
    IReadOnlyList<Wavespell> Wavespells { get; }
    IReadOnlyList<int> GapKins { get; }
    IReadOnlyDictionary<int, IReadOnlyList<int>> LookupTable { get; }
}

public interface IKinCalculator
{
    KinResolution Resolve(DateOnly date, LeapMode mode);
    Kin FromNumber(int number);
}

public interface IRelationResolver { KinRelation Relation(Kin a, Kin b); }
public interface ILifeCycleCalculator { IReadOnlyList<YearKin> YearKins(KinResolution birth, DateOnly birthDate, Feb29Policy policy); }
public interface IClassicMayaConverter { ClassicMayaDate Convert(DateOnly date); }
public interface IMayaEngine
{
    MayaProfile BuildProfile(MayaProfileRequest request);
    MayaCompatibility BuildCompatibility(MayaProfile a, MayaProfile b);
    /// <summary>
    /// Default arguments bind to the declared type, so calls made through this interface get
    /// JpStandard when mode is omitted.
    /// </summary>
    KinResolution DailyKin(DateOnly date, LeapMode mode = LeapMode.JpStandard);
    IReadOnlyList<MonthWave> MonthlyWaves(int year, int month, LeapMode mode = LeapMode.JpStandard);
}
public interface IOracleCalculator { Oracle For(Kin kin); }
