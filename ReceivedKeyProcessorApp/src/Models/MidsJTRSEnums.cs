/*
 * Declares ten internal enumerations, visible only inside this assembly, whose members take
 * implicit values from zero in declaration order because none assigns a number. Classification,
 * Compartment, KeyFunc and UpdateMethod open with NotDefined at zero and close with NA. UpdateRule
 * has only the NotDefined opener and CEAAff only the NA closer. The DataSource and three KeyEff
 * lists have neither, so in those lists zero names an ordinary member, and code that treats zero
 * as unset must check which enum it holds.
 */
namespace ReceivedKeyProcessorApp.Models;

/// <summary>
/// Values follow declaration order, not the alphabet: enMidsJTRSCEAAffKYV5 is 40 and the next
/// member, enMidsJTRSCEAAffKG84A, is 41. Inserting or reordering members shifts every later value
/// and changes the meaning of any number already stored.
/// </summary>
internal enum GapszMidsJTRSCEAAffmEnums
{
    enMidsJTRSCEAAffAEC160,
    enMidsJTRSCEAAffARC194,
    enMidsJTRSCEAAffARC201,
    enMidsJTRSCEAAffARC201A,
    enMidsJTRSCEAAffARC210,
    enMidsJTRSCEAAffARC220,
    enMidsJTRSCEAAffC11561,
    enMidsJTRSCEAAffCSZ1A,
    enMidsJTRSCEAAffGOE2,
    enMidsJTRSCEAAffGOE2DTD,
    enMidsJTRSCEAAffGPSPLGR,
    enMidsJTRSCEAAffGRC171,
    enMidsJTRSCEAAffHGX82,
    enMidsJTRSCEAAffNTDR,
    enMidsJTRSCEAAffKG194A,
    enMidsJTRSCEAAffKGV23,
    enMidsJTRSCEAAffKG3334,
    enMidsJTRSCEAAffKG40A,
    enMidsJTRSCEAAffKG45,
    enMidsJTRSCEAAffKG66A,
    enMidsJTRSCEAAffKG81,
    enMidsJTRSCEAAffKG94A,
    enMidsJTRSCEAAffKG95,
    enMidsJTRSCEAAffKGR66,
    enMidsJTRSCEAAffKGV11A,
    enMidsJTRSCEAAffKGV13,
    enMidsJTRSCEAAffKGV61,
    enMidsJTRSCEAAffKGV68,
    enMidsJTRSCEAAffKGV8,
    enMidsJTRSCEAAffKGV8B,
    enMidsJTRSCEAAffKGV9,
    enMidsJTRSCEAAffKI36,
    enMidsJTRSCEAAffKIR1C,
    enMidsJTRSCEAAffKIT1C,
    enMidsJTRSCEAAffKIV2A,
    enMidsJTRSCEAAffKIV3,
    enMidsJTRSCEAAffKIV7,
    enMidsJTRSCEAAffKSV1,
    enMidsJTRSCEAAffKY68,
    enMidsJTRSCEAAffKY90,
    enMidsJTRSCEAAffKYV5,
    enMidsJTRSCEAAffKG84A,
    enMidsJTRSCEAAffKG84C,
    enMidsJTRSCEAAffMO3,
    enMidsJTRSCEAAffRT1319,
    enMidsJTRSCEAAffRT1439,
    enMidsJTRSCEAAffKYK13,
    enMidsJTRSCEAAffKYX15,
    enMidsJTRSCEAAffKOI18,
    enMidsJTRSCEAAffKY57,
    enMidsJTRSCEAAffKY58,
    enMidsJTRSCEAAffKY67,
    enMidsJTRSCEAAffKG83,
    enMidsJTRSCEAAffHGX83,
    enMidsJTRSCEAAffHGX93,
    enMidsJTRSCEAAffHGX93A,
    enMidsJTRSCEAAffKW46OT,
    enMidsJTRSCEAAffKY100,
    enMidsJTRSCEAAffRT1523,
    enMidsJTRSCEAAffRT1523B,
    enMidsJTRSCEAAffKG184C,
    enMidsJTRSCEAAffKW46,
    enMidsJTRSCEAAffKOK22,
    enMidsJTRSCEAAffKOK13,
    enMidsJTRSCEAAffMX18290,
    enMidsJTRSCEAAffDTD,
    /// <summary>
    /// enMidsJTRSCEAAffUNKNOWN, at 66, and the final enMidsJTRSCEAAffNA, at 102, are separate
    /// members with separate values.
    /// </summary>
    enMidsJTRSCEAAffUNKNOWN,
    enMidsJTRSCEAAffPSC11,
    enMidsJTRSCEAAffPSC5,
    enMidsJTRSCEAAffWKS,
    enMidsJTRSCEAAffRT1794,
    enMidsJTRSCEAAffKY99A,
    enMidsJTRSCEAAffTSC154,
    enMidsJTRSCEAAffARC234,
    enMidsJTRSCEAAffPSC5D,
    enMidsJTRSCEAAffKS10,
    enMidsJTRSCEAAffARC231,
    enMidsJTRSCEAAffICIDS,
    enMidsJTRSCEAAffMAGR,
    enMidsJTRSCEAAffKG75,
    enMidsJTRSCEAAffKG175,
    enMidsJTRSCEAAffARC201D,
    enMidsJTRSCEAAffSPIDER,
    enMidsJTRSCEAAffKOV17,
    enMidsJTRSCEAAffAPX123,
    enMidsJTRSCEAAffKIV77,
    enMidsJTRSCEAAffKIV78,
    enMidsJTRSCEAAffKIV7M,
    enMidsJTRSCEAAffKIV19M,
    enMidsJTRSCEAAffKG235,
    enMidsJTRSCEAAffKG240,
    enMidsJTRSCEAAffKG250,
    enMidsJTRSCEAAffCSEL,
    enMidsJTRSCEAAffKIV6,
    enMidsJTRSCEAAffMIDSJTRS,
    enMidsJTRSCEAAffLINK16CM,
    enMidsJTRSCEAAffLINK16SYS,
    enMidsJTRSCEAAffMEDLEY,
    enMidsJTRSCEAAffBATON,
    enMidsJTRSCEAAffACCORDION,
    enMidsJTRSCEAAffAES,
    enMidsJTRSCEAAffJOSEKI,
    enMidsJTRSCEAAffNA
}

/// <summary>
/// Values run from 0 for NotDefined to 7 for NA, with Unclassified at 1 and TopSecret at 6.
/// </summary>
internal enum GapszMidsJTRSClassificationEnums
{
    enMidsJTRSClassificationNotDefined,
    enMidsJTRSClassificationUnclassified,
    enMidsJTRSClassificationFOUO,
    enMidsJTRSClassificationRestricted,
    enMidsJTRSClassificationConfidential,
    enMidsJTRSClassificationSecret,
    enMidsJTRSClassificationTopSecret,
    enMidsJTRSClassificationNA
}

/// <summary>
/// NotDefined is 0, US_ONLY is 1 and NA is 22. The numbered members form runs: SpecialAccess1 to
/// SpecialAccess5 are 10 to 14, and Coalition2 to Coalition8 are 15 to 21.
/// </summary>
internal enum GapszMidsJTRSCompartmentEnums
{
    enMidsJTRSCompartmentNotDefined,
    enMidsJTRSCompartmentUS_ONLY,
    enMidsJTRSCompartmentALLIED,
    enMidsJTRSCompartmentNATO,
    enMidsJTRSCompartmentNATO_ATOMAL,
    enMidsJTRSCompartmentINTEL_Sources,
    enMidsJTRSCompartmentCoalition,
    enMidsJTRSCompartmentUSAgency,
    enMidsJTRSCompartmentPublicSafety,
    enMidsJTRSCompartmentCCEB,
    enMidsJTRSCompartmentSpecialAccess1,
    enMidsJTRSCompartmentSpecialAccess2,
    enMidsJTRSCompartmentSpecialAccess3,
    enMidsJTRSCompartmentSpecialAccess4,
    enMidsJTRSCompartmentSpecialAccess5,
    enMidsJTRSCompartmentCoalition2,
    enMidsJTRSCompartmentCoalition3,
    enMidsJTRSCompartmentCoalition4,
    enMidsJTRSCompartmentCoalition5,
    enMidsJTRSCompartmentCoalition6,
    enMidsJTRSCompartmentCoalition7,
    enMidsJTRSCompartmentCoalition8,
    enMidsJTRSCompartmentNA
}

/// <summary>
/// With no unset member, the default value 0 is enMidsJTRSDataSourceOperator; DS_100_1 is 1,
/// DS_100_2 is 2 and JTRS is 3.
/// </summary>
internal enum GapszMidsJTRSDataSourceEnums
{
    enMidsJTRSDataSourceOperator,
    enMidsJTRSDataSourceDS_100_1,
    enMidsJTRSDataSourceDS_100_2,
    enMidsJTRSDataSourceJTRS
}

/// <summary>
/// Four members valued 0 to 3, so the default value is OpControlled.
/// </summary>
internal enum GapszMidsJTRSKeyEffControlMethodEnums
{
    enMidsJTRSKeyEffControlMethodOpControlled,
    enMidsJTRSKeyEffControlMethodWaveformControlled,
    enMidsJTRSKeyEffControlMethodAutoExpireRollover,
    enMidsJTRSKeyEffControlMethodNewMissionLoad
}

/// <summary>
/// OpControlled is 0, the fixed periods run from 1Day at 1 to 1Year at 6, and Indefinite is 7, so
/// within 1 to 6 a larger value names a longer period.
/// </summary>
internal enum GapszMidsJTRSKeyEffCryptoPeriodEnums
{
    enMidsJTRSKeyEffCryptoPeriodOpControlled,
    enMidsJTRSKeyEffCryptoPeriod1Day,
    enMidsJTRSKeyEffCryptoPeriod1Week,
    enMidsJTRSKeyEffCryptoPeriod1Month,
    enMidsJTRSKeyEffCryptoPeriod3Months,
    enMidsJTRSKeyEffCryptoPeriod6Months,
    enMidsJTRSKeyEffCryptoPeriod1Year,
    enMidsJTRSKeyEffCryptoPeriodIndefinite
}

/// <summary>
/// Three members valued 0 to 2; the default value is OpControlled, and UserEntered is 2.
/// </summary>
internal enum GapszMidsJTRSKeyEffDateTimeEnums
{
    enMidsJTRSKeyEffDateTimeOpControlled,
    enMidsJTRSKeyEffDateTimeImmediate,
    enMidsJTRSKeyEffDateTimeUserEntered
}

/// <summary>
/// NotDefined is 0 and NA is 23; plain Firefly is 1, while the two Firefly vector members are 17
/// and 18.
/// </summary>
internal enum GapszMidsJTRSKeyFuncEnums
{
    enMidsJTRSKeyFuncNotDefined,
    enMidsJTRSKeyFuncFirefly,
    enMidsJTRSKeyFuncKEK,
    enMidsJTRSKeyFuncKPK,
    enMidsJTRSKeyFuncMSK,
    enMidsJTRSKeyFuncQKEK,
    enMidsJTRSKeyFuncTEK,
    enMidsJTRSKeyFuncTSK,
    enMidsJTRSKeyFuncECUKEK,
    enMidsJTRSKeyFuncEFK,
    enMidsJTRSKeyFuncEBFK,
    enMidsJTRSKeyFuncAEK,
    enMidsJTRSKeyFuncASM,
    enMidsJTRSKeyFuncInitialKEK,
    enMidsJTRSKeyFuncFEK,
    enMidsJTRSKeyFuncKS1,
    enMidsJTRSKeyFuncKS0,
    enMidsJTRSKeyFuncFireflyVectorTEK,
    enMidsJTRSKeyFuncFireflyVectorKEK,
    enMidsJTRSKeyFuncCSSClass3DevCert,
    enMidsJTRSKeyFuncLinuxClass3DevCert,
    enMidsJTRSKeyFuncDoDRootCert,
    enMidsJTRSKeyFuncRCDDUSTEK,
    enMidsJTRSKeyFuncNA
}

/// <summary>
/// NotDefined is 0 and NA is 4, with OnCommand, PerCEARules and PerWaveformRules at 1 to 3.
/// </summary>
internal enum GapszMidsJTRSUpdateMethodEnums
{
    enMidsJTRSUpdateMethodNotDefined,
    enMidsJTRSUpdateMethodOnCommand,
    enMidsJTRSUpdateMethodPerCEARules,
    enMidsJTRSUpdateMethodPerWaveformRules,
    enMidsJTRSUpdateMethodNA
}

/// <summary>
/// Opens with NotDefined at 0 but has no NA member; Daily, Weekly and Monthly are 4, 5 and 6.
/// </summary>
internal enum GapszMidsJTRSUpdateRuleEnums
{
    enMidsJTRSUpdateRuleNotDefined,
    enMidsJTRSUpdateRuleOperatorCommand,
    enMidsJTRSUpdateRuleWaveformCommand,
    enMidsJTRSUpdateRuleAutomatic,
    enMidsJTRSUpdateRuleDaily,
    enMidsJTRSUpdateRuleWeekly,
    enMidsJTRSUpdateRuleMonthly
}
