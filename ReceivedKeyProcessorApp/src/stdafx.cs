/*
 * Declares the shared enumerations, two delegate types and two service interfaces for the Models,
 * Services, Services.Soi and ViewModels namespaces under ReceivedKeyProcessorApp. Nothing here
 * holds state or logic. Numbers matter wherever an integer is cast to one of these enums or a
 * value is stored as an integer. Explicit numbers fix those codes, and members without them take
 * 0, 1, 2 in declaration order. Several enums pair a NotDefined member at 0 with an NA member at
 * the top of their range, and five end with a Count member equal to the number of members before
 * it.
 */
using System;

namespace ReceivedKeyProcessorApp
{
    namespace Models
    {
        #region Enumerations

        /// <summary>
        /// <para>GapszMidsJTRSWaveformAffEnums</para>
        /// </summary>
        internal enum GapszMidsJTRSWaveformAffEnums
        {
            /// <summary>
            /// Members 0 through 28 have the same names and numbers as MidsJTRSWaveformAffEnum
            /// further down, but the last two differ: here TTNT is 29 and NON_WAVEFORM_SYSTEM_KEY
            /// is 30, while there they are 30 and 255. An integer cast between the two types keeps
            /// its meaning only up to 28. For example, MidsJTRSWaveformAffEnum TTNT (30) cast to
            /// this type reads as NON_WAVEFORM_SYSTEM_KEY.
            /// </summary>
            enMidsJTRSWaveformAffNotDefined = 0,
            enMidsJTRSWaveformAffWNW = 1,
            enMidsJTRSWaveformAffEPLRS_SADL = 2,
            enMidsJTRSWaveformAffSINCGARS_ESIP = 3,
            enMidsJTRSWaveformAffVHF_UHF_LOS = 4,
            enMidsJTRSWaveformAffVHF_UHF_FM_LMR = 5,
            enMidsJTRSWaveformAffCELLULAR_PCS = 6,
            enMidsJTRSWaveformAffHAVE_QUICK_I_II = 7,
            enMidsJTRSWaveformAffSATURN = 8,
            enMidsJTRSWaveformAffUHF_SATCOM = 9,
            enMidsJTRSWaveformAffMUOS_CAI = 10,
            enMidsJTRSWaveformAffMOBILE_SATELLITE_SERVICE = 11,
            enMidsJTRSWaveformAffLink_4A_TADIL_C = 12,
            enMidsJTRSWaveformAffLink_11A_TADIL_A = 13,
            enMidsJTRSWaveformAffLink_11B_TADIL_B = 14,
            enMidsJTRSWaveformAffLink_16_TADIL_J = 15,
            enMidsJTRSWaveformAffLink_22_NILE = 16,
            enMidsJTRSWaveformAffHF_ISB_ALE = 17,
            enMidsJTRSWaveformAffIFDL = 18,
            enMidsJTRSWaveformAffSTANAG_4193_IFF = 19,
            enMidsJTRSWaveformAffSTANAG_4529_HF_NB = 20,
            enMidsJTRSWaveformAffSTANAG_5066_HF_MSG = 21,
            enMidsJTRSWaveformAffDWTS = 22,
            enMidsJTRSWaveformAffSOLDIER_RADIO = 23,
            enMidsJTRSWaveformAffCOBRA = 24,
            enMidsJTRSWaveformAffIBS_M = 25,
            enMidsJTRSWaveformAffBOWMAN_HF = 26,
            enMidsJTRSWaveformAffBOWMAN_VHF = 27,
            enMidsJTRSWaveformAffBOWMAN_UHF = 28,
            enMidsJTRSWaveformAffTTNT = 29,
            /// <summary>
            /// The spelling AFF differs from every other member, and Enum.Parse is case-sensitive
            /// by default, so a lookup by name must use this exact form.
            /// </summary>
            enMidsJTRSWaveformAFFNON_WAVEFORM_SYSTEM_KEY = 30,
        }
        
        /// <summary>
        /// <para>ItemType</para>
        /// </summary>
        public enum ItemType
        {
            /// <summary>
            /// Explicit values 0 to 3 keep stored or cast integers stable if members are reordered;
            /// ShortTitle, at 0, is what an unset field of this type holds.
            /// </summary>
            ShortTitle = 0,
            
            Edition = 1,
            
            Segment = 2,
            
            Header = 3,
        }
        
        /// <summary>
        /// <para>KeyTypeSpecifier</para>
        /// </summary>
        internal enum KeyTypeSpecifier
        {
            /// <summary>
            /// Zero-based, so default(KeyTypeSpecifier) reads as BTEK rather than as an absent
            /// value.
            /// </summary>
            enKeyTypeSpecificerBTEK = 0,
            enKeyTypeSpecificerWKEK = 1,
            enKeyTypeSpecificerKS0 = 2,
            enKeyTypeSpecificerWIKS = 3,
            enKeyTypeSpecificerKS1 = 4,
            enKeyTypeSpecificerJA = 5,
        }
        
        /// <summary>
        /// <para>KeyTypeSpecifierData</para>
        /// </summary>
        internal enum KeyTypeSpecifierData
        {
            /// <summary>
            /// Each member equals its KeyTypeSpecifier namesake plus one; KS0, for instance, is 2
            /// there and 3 here. A direct cast without that offset pairs KeyTypeSpecifier KS0 (2)
            /// with WKEK (2) here. Zero has no name, so default(KeyTypeSpecifierData) matches no
            /// member.
            /// </summary>
            enKeyTypeSpecificerBTEK = 1,
            enKeyTypeSpecificerWKEK = 2,
            enKeyTypeSpecificerKS0 = 3,
            enKeyTypeSpecificerWIKS = 4,
            enKeyTypeSpecificerKS1 = 5,
            enKeyTypeSpecificerJA = 6,
        }
        
        /// <summary>
        /// <para>MidsJTRSCAffEnum</para>
        /// </summary>
        internal enum MidsJTRSCAffEnum
        {
            /// <summary>
            /// Values are sparse: 20, 23, 24, 45, 65 and 88 are skipped in the lower range, and
            /// above 101 only 109, 162, 168, 225 to 228, 239 and 255 appear. Enum.IsDefined returns
            /// false for a skipped integer, and ToString on such a value yields digits instead of a
            /// name. No member sits at 0, so an unset field of this type matches none.
            /// </summary>
            enMidsJTRSCEAAffAEC160 = 1,
            enMidsJTRSCEAAffARC194 = 2,
            enMidsJTRSCEAAffARC201 = 3,
            enMidsJTRSCEAAffARC201A = 4,
            enMidsJTRSCEAAffARC210 = 5,
            enMidsJTRSCEAAffARC220 = 6,
            enMidsJTRSCEAAffC11561 = 7,
            enMidsJTRSCEAAffCSZ1A = 8,
            enMidsJTRSCEAAffGOE2 = 9,
            enMidsJTRSCEAAffGOE2DTD = 10,
            enMidsJTRSCEAAffGPSPLGR = 11,
            enMidsJTRSCEAAffGRC171 = 12,
            enMidsJTRSCEAAffHGX82 = 13,
            enMidsJTRSCEAAffNTDR = 14,
            enMidsJTRSCEAAffKG194A = 15,
            enMidsJTRSCEAAffKGV23 = 16,
            enMidsJTRSCEAAffKG3334 = 17,
            enMidsJTRSCEAAffKG40A = 18,
            enMidsJTRSCEAAffKG45 = 19,
            enMidsJTRSCEAAffKG66A = 21,
            enMidsJTRSCEAAffKG81 = 22,
            enMidsJTRSCEAAffKG94A = 25,
            enMidsJTRSCEAAffKG95 = 26,
            enMidsJTRSCEAAffKGR66 = 27,
            enMidsJTRSCEAAffKGV11A = 28,
            enMidsJTRSCEAAffKGV13 = 29,
            enMidsJTRSCEAAffKGV61 = 30,
            enMidsJTRSCEAAffKGV68 = 31,
            enMidsJTRSCEAAffKGV8 = 32,
            enMidsJTRSCEAAffKGV8B = 33,
            enMidsJTRSCEAAffKGV9 = 34,
            enMidsJTRSCEAAffKI36 = 35,
            enMidsJTRSCEAAffKIR1C = 36,
            enMidsJTRSCEAAffKIT1C = 37,
            enMidsJTRSCEAAffKIV2A = 38,
            enMidsJTRSCEAAffKIV3 = 39,
            enMidsJTRSCEAAffKIV7 = 40,
            enMidsJTRSCEAAffKSV1 = 41,
            enMidsJTRSCEAAffKY68 = 42,
            enMidsJTRSCEAAffKY90 = 43,
            enMidsJTRSCEAAffKYV5 = 44,
            enMidsJTRSCEAAffKG84A = 46,
            enMidsJTRSCEAAffKG84C = 47,
            enMidsJTRSCEAAffMO3 = 48,
            enMidsJTRSCEAAffRT1319 = 49,
            enMidsJTRSCEAAffRT1439 = 50,
            enMidsJTRSCEAAffKYK13 = 51,
            enMidsJTRSCEAAffKYX15 = 52,
            enMidsJTRSCEAAffKOI18 = 53,
            enMidsJTRSCEAAffKY57 = 54,
            enMidsJTRSCEAAffKY58 = 55,
            enMidsJTRSCEAAffKY67 = 56,
            enMidsJTRSCEAAffKG83 = 57,
            enMidsJTRSCEAAffHGX83 = 58,
            enMidsJTRSCEAAffHGX93 = 59,
            enMidsJTRSCEAAffHGX93A = 60,
            enMidsJTRSCEAAffKW46OT = 61,
            enMidsJTRSCEAAffKY100 = 62,
            enMidsJTRSCEAAffRT1523 = 63,
            enMidsJTRSCEAAffRT1523B = 64,
            enMidsJTRSCEAAffKG184C = 66,
            enMidsJTRSCEAAffKW46 = 67,
            enMidsJTRSCEAAffKOK22 = 68,
            enMidsJTRSCEAAffKOK13 = 69,
            enMidsJTRSCEAAffMX18290 = 70,
            enMidsJTRSCEAAffDTD = 71,
            /// <summary>
            /// UNKNOWN (72) and NA (255) are distinct members, so a test for an absent value has
            /// two of them to consider, and neither is 0.
            /// </summary>
            enMidsJTRSCEAAffUNKNOWN = 72,
            enMidsJTRSCEAAffPSC11 = 73,
            enMidsJTRSCEAAffPSC5 = 74,
            enMidsJTRSCEAAffWKS = 75,
            enMidsJTRSCEAAffRT1794 = 76,
            enMidsJTRSCEAAffKY99A = 77,
            enMidsJTRSCEAAffTSC154 = 78,
            enMidsJTRSCEAAffARC234 = 79,
            enMidsJTRSCEAAffPSC5D = 80,
            enMidsJTRSCEAAffKS10 = 81,
            enMidsJTRSCEAAffARC231 = 82,
            /// <summary>
            /// This member is spelled with lowercase psc, unlike PSC5 and PSC5D, so a
            /// case-sensitive lookup by name must match that spelling.
            /// </summary>
            enMidsJTRSCEAAffpsc5C = 83,
            enMidsJTRSCEAAffICIDS = 84,
            enMidsJTRSCEAAffMAGR = 85,
            enMidsJTRSCEAAffKG75 = 86,
            enMidsJTRSCEAAffKG175 = 87,
            enMidsJTRSCEAAffARC201D = 89,
            enMidsJTRSCEAAffSPIDER = 90,
            enMidsJTRSCEAAffKOV17 = 91,
            enMidsJTRSCEAAffAPX123 = 92,
            enMidsJTRSCEAAffKIV77 = 93,
            enMidsJTRSCEAAffKIV78 = 94,
            enMidsJTRSCEAAffKIV7M = 95,
            enMidsJTRSCEAAffKIV19M = 96,
            enMidsJTRSCEAAffKG235 = 97,
            enMidsJTRSCEAAffKG240 = 98,
            enMidsJTRSCEAAffKG250 = 99,
            enMidsJTRSCEAAffCSEL = 100,
            enMidsJTRSCEAAffKIV6 = 101,
            enMidsJTRSCEAAffMIDSJTRS = 109,
            enMidsJTRSCEAAffLINK16CM = 162,
            enMidsJTRSCEAAffLINK16SYS = 168,
            enMidsJTRSCEAAffMEDLEY = 225,
            enMidsJTRSCEAAffBATON = 226,
            enMidsJTRSCEAAffACCORDION = 227,
            enMidsJTRSCEAAffAES = 228,
            enMidsJTRSCEAAffJOSEKI = 239,
            enMidsJTRSCEAAffNA = 255,
        }
        
        /// <summary>
        /// <para>MidsJTRSClassificationEnum</para>
        /// </summary>
        internal enum MidsJTRSClassificationEnum
        {
            /// <summary>
            /// Values are sparse (0, 3, 5, 6, 9, 10, 12, 63), so they cannot index an array sized
            /// by the member count. NotDefined at 0 is what an unset field holds, and NA at 63 is
            /// the highest.
            /// </summary>
            enMidsJTRSClassificationNotDefined = 0,
            enMidsJTRSClassificationUnclassified = 3,
            enMidsJTRSClassificationFOUO = 5,
            enMidsJTRSClassificationRestricted = 6,
            enMidsJTRSClassificationConfidential = 9,
            enMidsJTRSClassificationSecret = 10,
            enMidsJTRSClassificationTopSecret = 12,
            enMidsJTRSClassificationNA = 63,
        }
        
        /// <summary>
        /// <para>MidsJTRSCompartmentEnum</para>
        /// </summary>
        internal enum MidsJTRSCompartmentEnum
        {
            /// <summary>
            /// Sparse from NotDefined at 0 to NA at 255, so every value fits in an unsigned byte.
            /// Coalition2 to Coalition8 sit at scattered values between 30 and 43 rather than
            /// counting up by one.
            /// </summary>
            enMidsJTRSCompartmentNotDefined = 0,
            enMidsJTRSCompartmentUS_ONLY = 3,
            enMidsJTRSCompartmentALLIED = 5,
            enMidsJTRSCompartmentNATO = 6,
            enMidsJTRSCompartmentNATO_ATOMAL = 9,
            enMidsJTRSCompartmentINTEL_Sources = 10,
            enMidsJTRSCompartmentCoalition = 12,
            enMidsJTRSCompartmentUSAgency = 15,
            enMidsJTRSCompartmentPublicSafety = 17,
            enMidsJTRSCompartmentCCEB = 18,
            enMidsJTRSCompartmentSpecialAccess1 = 20,
            enMidsJTRSCompartmentSpecialAccess2 = 23,
            enMidsJTRSCompartmentSpecialAccess3 = 24,
            enMidsJTRSCompartmentSpecialAccess4 = 27,
            enMidsJTRSCompartmentSpecialAccess5 = 29,
            enMidsJTRSCompartmentCoalition2 = 30,
            enMidsJTRSCompartmentCoalition3 = 33,
            enMidsJTRSCompartmentCoalition4 = 34,
            enMidsJTRSCompartmentCoalition5 = 36,
            enMidsJTRSCompartmentCoalition6 = 39,
            enMidsJTRSCompartmentCoalition7 = 40,
            enMidsJTRSCompartmentCoalition8 = 43,
            enMidsJTRSCompartmentNA = 255,
        }
        
        /// <summary>
        /// <para>MidsJTRSDataSourceEnum</para>
        /// </summary>
        internal enum MidsJTRSDataSourceEnum
        {
            /// <summary>
            /// Operator is 0 and the default; the others are 1, 10 and 11, so casting any of 2
            /// through 9 gives a value with no name.
            /// </summary>
            enMidsJTRSDataSourceOperator = 0,
            enMidsJTRSDataSourceDS_100_1 = 1,
            enMidsJTRSDataSourceDS_100_2 = 10,
            enMidsJTRSDataSourceJTRS = 11,
        }
        
        /// <summary>
        /// <para>MidsJTRSKeyEffControlMethodEnum</para>
        /// </summary>
        internal enum MidsJTRSKeyEffControlMethodEnum
        {
            /// <summary>
            /// The real members run from 0 to 3 without gaps, so each can index an array of length
            /// Count (4). Enum.GetValues also returns Count, so a loop over all values sees one
            /// entry more than the real members.
            /// </summary>
            enMidsJTRSKeyEffControlMethodOpControlled = 0,
            enMidsJTRSKeyEffControlMethodWaveformControlled = 1,
            enMidsJTRSKeyEffControlMethodAutoExpireRollover = 2,
            enMidsJTRSKeyEffControlMethodNewMissionLoad = 3,
            enMidsJTRSKeyEffControlMethodCount = 4,
        }
        
        /// <summary>
        /// <para>MidsJTRSKeyEffCryptoPeriodEnum</para>
        /// </summary>
        internal enum MidsJTRSKeyEffCryptoPeriodEnum
        {
            /// <summary>
            /// Periods run from 0 to 7 without gaps, with OpControlled at 0 as the default. Count
            /// at 8 follows the control-method pattern: an array of length 8 holds one slot for
            /// each period from OpControlled to Indefinite.
            /// </summary>
            enMidsJTRSKeyEffCryptoPeriodOpControlled = 0,
            enMidsJTRSKeyEffCryptoPeriod1Day = 1,
            enMidsJTRSKeyEffCryptoPeriod1Week = 2,
            enMidsJTRSKeyEffCryptoPeriod1Month = 3,
            enMidsJTRSKeyEffCryptoPeriod3Months = 4,
            enMidsJTRSKeyEffCryptoPeriod6Months = 5,
            enMidsJTRSKeyEffCryptoPeriod1Year = 6,
            enMidsJTRSKeyEffCryptoPeriodIndefinite = 7,
            enMidsJTRSKeyEffCryptoPeriodCount = 8,
        }
        
        /// <summary>
        /// <para>MidsJTRSKeyEffDateTimeEnum</para>
        /// </summary>
        internal enum MidsJTRSKeyEffDateTimeEnum
        {
            /// <summary>
            /// Immediate is 1 and UserEntered is 2; Count at 3 is one past the last real member,
            /// like the other Count members in this file.
            /// </summary>
            enMidsJTRSKeyEffDateTimeOpControlled = 0,
            enMidsJTRSKeyEffDateTimeImmediate = 1,
            enMidsJTRSKeyEffDateTimeUserEntered = 2,
            enMidsJTRSKeyEffDateTimeCount = 3,
        }
        
        /// <summary>
        /// <para>MidsJTRSKeyFuncEnum</para>
        /// </summary>
        internal enum MidsJTRSKeyFuncEnum
        {
            /// <summary>
            /// Sparse from NotDefined at 0 to NA at 63, with the two Firefly vector members at 45
            /// and 46 and the certificate members at 48, 51 and 53. A range test such as value
            /// &lt;= 63 also accepts unnamed values like 4, whereas Enum.IsDefined rejects them.
            /// </summary>
            enMidsJTRSKeyFuncNotDefined = 0,
            enMidsJTRSKeyFuncFirefly = 3,
            enMidsJTRSKeyFuncKEK = 5,
            enMidsJTRSKeyFuncKPK = 6,
            enMidsJTRSKeyFuncMSK = 9,
            enMidsJTRSKeyFuncQKEK = 10,
            enMidsJTRSKeyFuncTEK = 12,
            enMidsJTRSKeyFuncTSK = 15,
            enMidsJTRSKeyFuncECUKEK = 17,
            enMidsJTRSKeyFuncEFK = 18,
            enMidsJTRSKeyFuncEBFK = 20,
            enMidsJTRSKeyFuncAEK = 23,
            enMidsJTRSKeyFuncASM = 24,
            enMidsJTRSKeyFuncInitialKEK = 27,
            enMidsJTRSKeyFuncFEK = 29,
            enMidsJTRSKeyFuncKS1 = 32,
            enMidsJTRSKeyFuncKS0 = 35,
            enMidsJTRSKeyFuncFireflyVectorTEK = 45,
            enMidsJTRSKeyFuncFireflyVectorKEK = 46,
            enMidsJTRSKeyFuncCSSClass3DevCert = 48,
            enMidsJTRSKeyFuncLinuxClass3DevCert = 51,
            enMidsJTRSKeyFuncDoDRootCert = 53,
            enMidsJTRSKeyFuncRCDDUSTEK = 54,
            enMidsJTRSKeyFuncMKEK = 61,
            enMidsJTRSKeyFuncNA = 63,
        }
        
        /// <summary>
        /// <para>MidsJTRSUpdateMethodEnum</para>
        /// </summary>
        internal enum MidsJTRSUpdateMethodEnum
        {
            /// <summary>
            /// NA is an ordinary member at 4 here, and Count at 5 includes it. In Classification
            /// and KeyFunc, by contrast, NA sits at the top of a sparse range.
            /// </summary>
            enMidsJTRSUpdateMethodNotDefined = 0,
            enMidsJTRSUpdateMethodOnCommand = 1,
            enMidsJTRSUpdateMethodPerCEARules = 2,
            enMidsJTRSUpdateMethodPerWaveformRules = 3,
            enMidsJTRSUpdateMethodNA = 4,
            enMidsJTRSUpdateMethodCount = 5,
        }
        
        /// <summary>
        /// <para>MidsJTRSUpdateRuleEnum</para>
        /// </summary>
        internal enum MidsJTRSUpdateRuleEnum
        {
            /// <summary>
            /// Contiguous from 0 to 6, so Count at 7 equals the number of rules including
            /// NotDefined.
            /// </summary>
            enMidsJTRSUpdateRuleNotDefined = 0,
            enMidsJTRSUpdateRuleOperatorCommand = 1,
            enMidsJTRSUpdateRuleWaveformCommand = 2,
            enMidsJTRSUpdateRuleAutomatic = 3,
            enMidsJTRSUpdateRuleDaily = 4,
            enMidsJTRSUpdateRuleWeekly = 5,
            enMidsJTRSUpdateRuleMonthly = 6,
            enMidsJTRSUpdateRuleCount = 7,
        }
        
        /// <summary>
        /// <para>MidsJTRSWaveformAffEnum</para>
        /// </summary>
        internal enum MidsJTRSWaveformAffEnum
        {
            /// <summary>
            /// Matches GapszMidsJTRSWaveformAffEnums through BOWMAN_UHF at 28, then skips 29, so a
            /// cast of 29 has no name here. TTNT takes 30 and NON_WAVEFORM_SYSTEM_KEY takes 255.
            /// </summary>
            enMidsJTRSWaveformAffNotDefined = 0,
            enMidsJTRSWaveformAffWNW = 1,
            enMidsJTRSWaveformAffEPLRS_SADL = 2,
            enMidsJTRSWaveformAffSINCGARS_ESIP = 3,
            enMidsJTRSWaveformAffVHF_UHF_LOS = 4,
            enMidsJTRSWaveformAffVHF_UHF_FM_LMR = 5,
            enMidsJTRSWaveformAffCELLULAR_PCS = 6,
            enMidsJTRSWaveformAffHAVE_QUICK_I_II = 7,
            enMidsJTRSWaveformAffSATURN = 8,
            enMidsJTRSWaveformAffUHF_SATCOM = 9,
            enMidsJTRSWaveformAffMUOS_CAI = 10,
            enMidsJTRSWaveformAffMOBILE_SATELLITE_SERVICE = 11,
            enMidsJTRSWaveformAffLink_4A_TADIL_C = 12,
            enMidsJTRSWaveformAffLink_11A_TADIL_A = 13,
            enMidsJTRSWaveformAffLink_11B_TADIL_B = 14,
            enMidsJTRSWaveformAffLink_16_TADIL_J = 15,
            enMidsJTRSWaveformAffLink_22_NILE = 16,
            enMidsJTRSWaveformAffHF_ISB_ALE = 17,
            enMidsJTRSWaveformAffIFDL = 18,
            enMidsJTRSWaveformAffSTANAG_4193_IFF = 19,
            enMidsJTRSWaveformAffSTANAG_4529_HF_NB = 20,
            enMidsJTRSWaveformAffSTANAG_5066_HF_MSG = 21,
            enMidsJTRSWaveformAffDWTS = 22,
            enMidsJTRSWaveformAffSOLDIER_RADIO = 23,
            enMidsJTRSWaveformAffCOBRA = 24,
            enMidsJTRSWaveformAffIBS_M = 25,
            enMidsJTRSWaveformAffBOWMAN_HF = 26,
            enMidsJTRSWaveformAffBOWMAN_VHF = 27,
            enMidsJTRSWaveformAffBOWMAN_UHF = 28,
            enMidsJTRSWaveformAffTTNT = 30,
            enMidsJTRSWaveformAFFNON_WAVEFORM_SYSTEM_KEY = 255,
        }
        
        /// <summary>
        /// <para>TagType</para>
        /// </summary>
        public enum TagType
        {
            /// <summary>
            /// Each member carries a DescriptionAttribute, whose text is read only through
            /// reflection; ToString still returns the member name, such as DS101, not the text.
            /// DS-101 is the only text without the word Tag.
            /// </summary>
            [System.ComponentModel.Description("No Tag")]
            None = 0,
            
            [System.ComponentModel.Description("IFF Tag")]
            IFF = 1,
            
            [System.ComponentModel.Description("MIDS JTRS Tag")]
            MIDS_JTRS = 2,
            
            [System.ComponentModel.Description("TR Tag")]
            TR = 3,
            
            [System.ComponentModel.Description("LNKS Tag")]
            LNKS = 4,
            
            [System.ComponentModel.Description("DS-101")]
            DS101 = 5,
        }

        #endregion
        #region Delegates

        /// <summary>
        /// Handlers receive only the event arguments, with no sender parameter, so the signature
        /// does not tell them which object raised the event. Several handlers can be combined with
        /// += and run in the order they were added.
        /// </summary>
        public delegate void ZeroizeDoneEventHandler(ZeroizeDoneEventArgs e);

        /// <summary>
        /// Same shape as the done handler. When a combined delegate is invoked and one handler
        /// throws, the handlers after it in the list are not called.
        /// </summary>
        public delegate void ZeroizeErrorEventHandler(ZeroizeErrorEventArgs e);
        #endregion
    }

    namespace Services
    {
        #region Enumerations

        /// <summary>
        /// <para>EcuRestriction</para>
        /// </summary>
        public enum EcuRestriction
        {
            /// <summary>
            /// Members take implicit values 0 to 3 in order, and None, declared last, aliases this
            /// member at 0. The two therefore compare equal, a switch cannot carry case labels for
            /// both, and ToString on 0 may return either name.
            /// </summary>
            Unrestricted,
            
            OneSegmentOnly,
            
            /// <summary>Keys may only be loaded into IFF location A and no other (IFFx rule).</summary>
            OneSegmentAndLocation,
            
            /// <summary>Only one location may hold keys across the whole ECU.</summary>
            OneLocationOnly,

            /// <summary>No restriction beyond one key per location.</summary>
            None = Unrestricted,
        }
        
        /// <summary>
        /// <para>KeyGenerationMode</para>
        /// </summary>
        public enum KeyGenerationMode
        {
            /// <summary>
            /// Implicit values 0 to 3; Random at 0 is the mode an unset field holds.
            /// </summary>
            Random,
            
            KnownValue,
            
            CustomRepeat,
            
            FileBased,
        }
        
        /// <summary>
        /// <para>MissionValidationCheck</para>
        /// </summary>
        public enum MissionValidationCheck
        {
            /// <summary>
            /// Implicit values 0 to 4 with no None member, so default(MissionValidationCheck) is
            /// WkekMismatch and cannot be told apart from an explicit choice of that check.
            /// </summary>
            WkekMismatch,
            
            DuplicateGroups,
            
            BtekDateMismatch,
            
            BtekEditionSequence,
            
            DuplicateMissionIdentity,
        }
        
        /// <summary>
        /// <para>RadioType</para>
        /// </summary>
        public enum RadioType
        {
            /// <summary>
            /// KOR89 is 0 and KOR2526 is 1; with no unset member, an uninitialized field reads as
            /// KOR89.
            /// </summary>
            KOR89,
            
            KOR2526,
        }
        
        /// <summary>
        /// <para>RadioValidityStatus</para>
        /// </summary>
        public enum RadioValidityStatus
        {
            /// <summary>
            /// Valid comes first and so is 0, which means an uninitialized status reads as Valid,
            /// not Unknown, unless Unknown is assigned explicitly.
            /// </summary>
            Valid,
            
            Invalid,
            
            Unknown,
        }
        
        /// <summary>
        /// <para>SgmpKeyPacketType</para>
        /// </summary>
        public enum SgmpKeyPacketType
        {
            /// <summary>
            /// Unknown at 0 is the default. The three Btek members take 2, 3 and 4 and the three
            /// Bkek members take 5, 6 and 7, purely by declaration order, so inserting a member
            /// shifts every later value.
            /// </summary>
            Unknown,
            
            Buek,
            
            Btek1,
            
            Btek2,
            
            Btek3,
            
            Bkekr,
            
            Bkekb,
            
            BkekX,
            
            Mapubp,
            
            SgmpSignature,
            
            RkpSignature,
        }
        
        /// <summary>
        /// <para>SuggestionType</para>
        /// </summary>
        public enum SuggestionType
        {
            /// <summary>
            /// Implicit values 0 to 3 with Attribute as the default; because none are fixed,
            /// reordering the members changes any stored integer.
            /// </summary>
            Attribute,
            
            Pattern,
            
            Global,
            
            Complex,
        }
        
        /// <summary>
        /// <para>UPhilFillMode</para>
        /// </summary>
        public enum UPhilFillMode
        {
            /// <summary>
            /// DS101 is 0, DS101Wakeup 1, RS232 2 and DS102 3. Values follow declaration order, and
            /// the digits in the names play no part in them.
            /// </summary>
            DS101,
            
            DS101Wakeup,
            
            RS232,
            
            DS102,
        }

        #endregion
        #region Interfaces

        /// <summary>
        /// Every member returns a Task, so a caller sees completion, and any exception, only by
        /// awaiting it. The two bool answers are read from the completed tasks.
        /// </summary>
        public interface IDatabaseSeedService
        {
            System.Threading.Tasks.Task SeedDatabaseIfEmptyAsync();

            System.Threading.Tasks.Task ClearDatabaseAsync();

            System.Threading.Tasks.Task<bool> HasDataAsync();

            System.Threading.Tasks.Task<bool> ValidateDatabaseIntegrityAsync();
        }

        /// <summary>
        /// SetTheme takes theme and accent together, and SetAccent takes only the accent.
        /// ToggleTheme takes no argument, so the next theme is chosen inside the implementation.
        /// </summary>
        public interface IThemeService
        {
            void SetTheme(ReceivedKeyProcessorApp.Models.AppTheme theme, ReceivedKeyProcessorApp.Models.AccentColor accent);

            ReceivedKeyProcessorApp.Models.AppTheme GetCurrentTheme();

            ReceivedKeyProcessorApp.Models.AccentColor GetCurrentAccent();

            void ToggleTheme();

            void SetAccent(ReceivedKeyProcessorApp.Models.AccentColor accent);
        }

        #endregion
    }

    namespace Services.Soi
    {
        #region Enumerations

        /// <summary>
        /// <para>HopsetTargetDefinition</para>
        /// </summary>
        public enum HopsetTargetDefinition
        {
            /// <summary>
            /// Implicit values 0 to 3 with NetDef as the default and Common at 3.
            /// </summary>
            NetDef,
            
            NetDefL7,
            
            NetDefL7L8,
            
            Common,
        }
        
        /// <summary>
        /// <para>RbecsTagType</para>
        /// </summary>
        public enum RbecsTagType
        {
            /// <summary>
            /// Lockout at 0 is the default; Hopset is 1 and Transec 2.
            /// </summary>
            Lockout,
            
            Hopset,
            
            Transec,
        }
        
        /// <summary>
        /// <para>SoiNetClass</para>
        /// </summary>
        public enum SoiNetClass
        {
            /// <summary>
            /// NoCallword is 0 and therefore the class of an unset field; Fixed is 1 and Random 2.
            /// </summary>
            NoCallword,
            
            Fixed,
            
            Random,
        }

        #endregion
    }

    namespace ViewModels
    {
        #region Enumerations

        /// <summary>
        /// <para>DebugPrintLevel</para>
        /// </summary>
        public enum DebugPrintLevel
        {
            /// <summary>
            /// Default is the first member, so at 0 it is also what default(DebugPrintLevel)
            /// yields; MoreInfo is 1.
            /// </summary>
            Default,
            
            MoreInfo,
        }
        
        /// <summary>
        /// <para>FduType</para>
        /// </summary>
        public enum FduType
        {
            /// <summary>
            /// None at 0 is the default, so an unset field reads as None; Fdu01B0 is 1 and Fdu02B0
            /// is 2.
            /// </summary>
            None,
            
            Fdu01B0,
            
            Fdu02B0,
        }
        
        /// <summary>
        /// <para>StartTimeMode</para>
        /// </summary>
        public enum StartTimeMode
        {
            /// <summary>
            /// DateTime at 0 is the default, so an unset mode reads as DateTime rather than
            /// OperatorControlled (1) or Immediate (2).
            /// </summary>
            DateTime,
            
            OperatorControlled,
            
            Immediate,
        }

        #endregion
    }
}
