/*
 * Holds polynomial coefficient tables for eight thermocouple types and two static methods that
 * pick a table by type and by the range the argument falls in, then evaluate it.
 * TemperatureToVoltage compares its raw argument against per-type ranges, evaluates the matching
 * forward table through EvaluateWithAnomalyTerm and divides the sum by 1000. VoltageToTemperature
 * multiplies its argument by 1000 first, then evaluates the matching inverse table through
 * EvaluatePolynomial without rescaling the result. All state is static, so no setup call or call
 * order is needed. Both methods return 0 when the type has no branch or the argument lies outside
 * every range.
 */
namespace Acquisition {
    /// <summary>
    /// Has no instance state; in every table, entry i multiplies the argument raised to the power
    /// i.
    /// </summary>
    internal class ThermocoupleTables {
        /// <summary>
        /// Builds an object with nothing to initialize, since the tables are static fields set up
        /// before the type is first used.
        /// </summary>
        internal ThermocoupleTables() {
        }
        /// <summary>
        /// All fifteen entries are read by the T branch of TemperatureToVoltage for arguments from
        /// -270 to 0; the zero first entry makes an argument of 0 give 0.
        /// </summary>
        internal static double[] TypeTForwardNegative = new double[] {
 0,
 0.038748106364,
 4.4194434347E-05,
 1.18443231050E-07,
 2.00329735540E-08,
 9.01380195590E-10,
 2.26511565930E-11,
 3.60711542050E-13,
 3.84939398830E-15,
 2.82135219250E-17,
 1.42515947790E-19,
 4.87686622860E-22,
 1.07955392700E-24,
 1.39450270620E-27,
 7.97951539270E-31};
        /// <summary>
        /// Read in full (9 entries) for T arguments above 0 up to 400; it shares its first two
        /// entries with the negative table, so the two pieces agree in value and slope at 0.
        /// </summary>
        internal static double[] TypeTForwardPositive = new double[] {
 0,
 0.038748106364,
 3.329222788E-05,
 2.0618243404E-07,
 -2.1882256846E-09,
 1.0996880928E-11,
 -3.0815758772E-14,
 4.5479135290E-17,
 -2.7512901673E-20};
        internal static double[] TypeTInverseNegative = new double[] {
 0,
 25.949192,
 -0.21316967,
 0.79018692,
 0.42527777,
 0.13304473,
 0.020241446,
 0.0012668171};
        /// <summary>
        /// The trailing zero adds nothing, but VoltageToTemperature still reads all 8 entries for
        /// scaled T arguments from 0 up to, but not including, 20.872.
        /// </summary>
        internal static double[] TypeTInversePositive = new double[] {
 0,
 25.928,
 -0.7602961,
 0.04637791,
 -0.002165394,
 0.00006048144,
 -0.0000007293422,
 0};
        internal static double[] TypeSForwardLow = new double[] {
 0,
 0.00540313308631,
 0.0000125934289740,
 -2.32477968689E-08,
 3.22028823036E-11,
 -3.31465196389E-14,
 2.55744251786E-17,
 -1.25068871393E-20,
 2.71443176145E-24};
        internal static double[] TypeSForwardMid = new double[] {
 1.32900444085,
 0.00334509311344,
 0.00000654805192818,
 -1.64856259209E-09,
 1.29989605174E-14};
        internal static double[] TypeSForwardHigh = new double[] {
 146.628232636,
 -0.258430516752,
 0.000163693574641,
 -3.30439046987E-08,
 -9.43223690612E-15};
        internal static double[] TypeSInverseLow = new double[] {
 0,
 184.94946,
 -80.0504062,
 102.23743,
 -152.248592,
 188.821343,
 -159.085941,
 82.302788,
 -23.4181944,
 2.7978626};
        internal static double[] TypeSInverseMid = new double[] {
 12.91507177,
 146.6298863,
 -15.34713402,
 3.145945973,
 -0.4163257839,
 0.03187963771,
 -0.0012916375,
 0.00002183475087,
 -1.447379511E-07,
 8.211272125E-09};
        /// <summary>
        /// Reached only for scaled S arguments from 11.95 to 17.536, because the Mid branch tested
        /// before it claims everything below 11.95; the four trailing zeros pad it to the 10
        /// entries its call reads.
        /// </summary>
        internal static double[] TypeSInverseHighA = new double[] {
 -80.87801117,
 162.1573104,
 -8.536869453,
 0.4719686976,
 -0.01441693666,
 0.0002081618890,
 0,
 0,
 0,
 0};
        /// <summary>
        /// Only the first 8 entries are read, because its call passes max 8; the zeros beyond them
        /// would not change the sum either way.
        /// </summary>
        internal static double[] TypeSInverseHighB = new double[] {
 53338.75126,
 -12358.92298,
 1092.657613,
 -42.65693686,
 0.6247205420,
 0,
 0,
 0,
 0,
 0};
        internal static double[] TypeRForwardLow = new double[] {
 0,
 0.005289617297650,
 1.39166589782E-05,
 -2.38855693017E-08,
 3.56916001063E-11,
 -4.62347666298E-14,
 5.00777441034E-17,
 -3.73105886191E-20,
 1.57716482367E-23,
 -2.81038625251E-27};
        internal static double[] TypeRForwardMid = new double[] {
 2.95157925316,
 -0.00252061251332,
 1.59564501865E-05,
 -7.64085947576E-09,
 2.05305291024E-12,
 -2.93359668173E-16};
        internal static double[] TypeRForwardHigh = new double[] {
 152.232118209,
 -0.268819888545,
 0.000171280280471,
 -3.45895706453E-08,
 -9.34633971046E-15};
        internal static double[] TypeRInverseLow = new double[] {
 0,
 188.9138,
 -93.83529,
 130.68619,
 -227.0358,
 351.45659,
 -389.539,
 282.39471,
 -126.07281,
 31.353611,
 -3.3187769};
        internal static double[] TypeRInverseMid = new double[] {
 13.34584505,
 147.2644573,
 -18.44024844,
 4.031129726,
 -0.6249428360,
 0.06468412046,
 -0.004458750426,
 0.0001994710149,
 -5.31340179E-06,
 6.481976217E-08,
 0};
        /// <summary>
        /// Its range starts at 11.361, but the Mid branch takes scaled R arguments below 13.228
        /// first, so this table only serves 13.228 through 19.739, including the 19.739 endpoint it
        /// shares with TypeRInverseHigh.
        /// </summary>
        internal static double[] TypeRInverseUpper = new double[] {
 -81.99599416,
 155.3962042,
 -8.342197663,
 0.4279433549,
 -0.01191577910,
 0.0001492290091,
 0,
 0,
 0,
 0,
 0};
        internal static double[] TypeRInverseHigh = new double[] {
 34061.77836,
 -7023.729171,
 558.2903813,
 -19.52394635,
 0.25607402310,
 0,
 0,
 0,
 0,
 0,
 0};
        internal static double[] TypeNForwardNegative = new double[] {
 0,
 0.026159105962,
 1.0957484228E-05,
 -9.3841111554E-08,
 -4.6412039759E-11,
 -2.6303357716E-12,
 -2.2653438003E-14,
 -7.6089300791E-17,
 -9.3419667835E-20};
        internal static double[] TypeNForwardPositive = new double[] {
 0,
 0.025929394601,
 1.571014188E-05,
 4.3825627237E-08,
 -2.5261169794E-10,
 6.4311819339E-13,
 -1.0063471519E-15,
 9.9745338992E-19,
 -6.0863245607E-22,
 2.0849229339E-25,
 -3.0682196151E-29};
        internal static double[] TypeNInverseNegative = new double[] {
 0,
 38.436847,
 1.1010485,
 5.2229312,
 7.2060525,
 5.8488586,
 2.7754916,
 0.77075166,
 0.11582665,
 0.0073138868};
        internal static double[] TypeNInverseLow = new double[] {
 0,
 38.6896,
 -1.08267,
 0.0470205,
 -2.12169E-06,
 -0.000117272,
 5.3928E-06,
 -7.98156E-08,
 0,
 0};
        internal static double[] TypeNInverseHigh = new double[] {
 19.72485,
 33.00943,
 -0.3915159,
 0.009855391,
 -0.0001274371,
 7.767022E-07,
 0,
 0,
 0,
 0};
        internal static double[] TypeEForwardNegative = new double[] {
 0,
 0.058665508708,
 4.5410977124E-05,
 -7.7998048686E-07,
 -2.5800160843E-08,
 -5.9452583057E-10,
 -9.3214058667E-12,
 -1.0287605534E-13,
 -8.0370123621E-16,
 -4.3979497391E-18,
 -1.6414776355E-20,
 -3.9673619516E-23,
 -5.5827328721E-26,
 -3.4657842013E-29};
        internal static double[] TypeEForwardPositive = new double[] {
 0,
 0.05866550871,
 4.5032275582E-05,
 2.8908407212E-08,
 -3.3056896652E-10,
 6.502440327E-13,
 -1.9197495504E-16,
 -1.2536600497E-18,
 2.1489217569E-21,
 -1.4388041782E-24,
 3.5960899481E-28};
        internal static double[] TypeEInverseNegative = new double[] {
 0,
 16.977288,
 -0.4351497,
 -0.15859697,
 -0.092502871,
 -0.026084314,
 -0.0041360199,
 -0.00034034030,
 -1.156489E-05,
 0};
        internal static double[] TypeEInversePositive = new double[] {
 0,
 17.057035,
 -0.23301759,
 0.0065435585,
 -7.3562749E-05,
 -1.7896001E-06,
 8.4036165E-08,
 -1.3735879E-09,
 1.0629823E-11,
 -3.2447087E-14};
        internal static double[] TypeBForwardLow = new double[] {
 0,
 -0.00024650818346,
 5.9040421171E-06,
 -1.3257931636E-09,
 1.5668291901E-12,
 -1.694452924E-15,
 6.2990347094E-19};
        internal static double[] TypeBForwardHigh = new double[] {
 -3.8938168621,
 0.028571747470,
 -8.4885104785E-05,
 1.5785280164E-07,
 -1.6835344864E-10,
 1.1109794013E-13,
 -4.4515431033E-17,
 9.8975640821E-21,
 -9.3791330289E-25};
        internal static double[] TypeBInverseLow = new double[] {
 98.423321,
 699.715,
 -847.65304,
 1005.2644,
 -833.45952,
 455.08542,
 -155.23037,
 29.88675,
 -2.474286};
        internal static double[] TypeBInverseHigh = new double[] {
 213.15071,
 285.10504,
 -52.742887,
 9.9160804,
 -1.2965303,
 0.11195870,
 -0.0060625199,
 0.00018661696,
 -2.4878585E-06};
        internal static double[] TypeKInverseNegative = new double[] {
 0.0,
 25.173462,
 -1.1662878,
 -1.0833638,
 -0.89773540,
 -0.37342377,
 -0.086632643,
 -0.010450598,
 -0.00051920577,
 0.0};
        internal static double[] TypeKInverseLow = new double[] {
 0.0,
 25.08355,
 0.078601060,
 -0.25031310,
 0.083152700,
 -0.012280340,
 0.00098040360,
 -0.000044130300,
 0.0000010577340,
 -1.052755E-08};
        internal static double[] TypeKInverseHigh = new double[] {
 -131.8058,
 48.30222,
 -1.646031,
 0.05464731,
 -0.000965071500,
 0.0000088021930,
 -3.11081E-08,
 0.0,
 0.0,
 0.0};
        internal static double[] TypeKForwardNegative = new double[] {
 0.0,
 0.039450128025,
 2.3622373598E-05,
 -3.2858906784E-07,
 -4.9904828777E-09,
 -6.7509059173E-11,
 -5.7410327428E-13,
 -3.1088872894E-15,
 -1.0451609365E-17,
 -1.9889266878E-20,
 -1.6322697486E-23};
        /// <summary>
        /// The only forward table evaluated with the extra exponential term in
        /// EvaluateWithAnomalyTerm; at an argument of 0 that term almost cancels its nonzero first
        /// entry.
        /// </summary>
        internal static double[] TypeKForwardPositive = new double[] {
 -0.017600413686,
 0.038921204975,
 1.8558770032E-05,
 -9.9457592874E-08,
 3.1840945719E-10,
 -5.6072844889E-13,
 5.6075059059E-16,
 -3.2020720003E-19,
 9.7151147152E-23,
 -1.2104721275E-26};
        /// <summary>
        /// Amplitude a, exponent factor s and center c of the term a * exp(s * (x - c)^2) that
        /// EvaluateWithAnomalyTerm adds when extraExp is true; with s negative it is a bump peaking
        /// at x = c.
        /// </summary>
        internal static double AnomalyAmplitude = 0.1185976;
        internal static double AnomalyExponentScale = -0.0001183432;
        internal static double AnomalyCenterTemperature = 126.9686;
        internal static double[] TypeJInverseNegative = new double[] {
 0.0,
 19.528268,
 -1.2286185,
 -1.0752178,
 -0.59086933,
 -0.17256713,
 -0.028131513,
 -0.0023963370,
 -0.000083823321};
        internal static double[] TypeJInverseLow = new double[] {
 0.0,
 19.78425,
 -0.20012040,
 0.010369690,
 -0.00025496870,
 0.0000035851530,
 -5.344285E-08,
 5.09989E-10,
 0.0};
        internal static double[] TypeJInverseHigh = new double[] {
 -3113.58187,
 300.543684,
 -9.94773230,
 0.170276630,
 -0.001430334680,
 0.00000473886084,
 0.0,
 0.0,
 0.0};
        internal static double[] TypeJForwardLow = new double[] {
 0.0,
 0.050381187815,
 3.047583693E-05,
 -8.568106572E-08,
 1.3228195295E-10,
 -1.7052958337E-13,
 2.0948090697E-16,
 -1.2538395336E-19,
 1.5631725697E-23};
        internal static double[] TypeJForwardHigh = new double[] {
 296.45625681,
 -1.4976127786,
 0.0031787103924,
 -3.1847686701E-06,
 1.5720819004E-09,
 -3.0691369056E-13};
        /// <summary>
        /// Evaluates a forward table chosen by type and range, then divides the sum by 1000. Each
        /// type has its own if, but since the type equals at most one of them, at most one
        /// assignment happens.
        /// </summary>
        internal static double TemperatureToVoltage(OpenLayers.Base.ThermocoupleType thermocoupleType, double voltage) {
            // Stays 0 when the type has no branch or the argument lies outside every range, so
            // such calls return 0 rather than failing, indistinguishable from a genuine result of
            // 0.
            double temperature = 0;
            // The ranges touch at 760 and the first test includes that value, so 760 itself uses
            // TypeJForwardLow; the same first-match rule settles K at 0 and B at 630.
            if(thermocoupleType == OpenLayers.Base.ThermocoupleType.J)
                if(voltage >= -210 && voltage <= 760) temperature = EvaluateWithAnomalyTerm(TypeJForwardLow , voltage, 9, false);
                else if(voltage >= 760 && voltage <= 1200) temperature = EvaluateWithAnomalyTerm(TypeJForwardHigh , voltage, 6, false);
            // Only the positive K piece passes extraExp true; an argument of exactly 0 takes the
            // negative piece instead and gives exactly 0.
            if(thermocoupleType == OpenLayers.Base.ThermocoupleType.K)
                if(voltage >= -270 && voltage <= 0) temperature = EvaluateWithAnomalyTerm(TypeKForwardNegative , voltage, 11, false);
                else if(voltage >= 0 && voltage <= 1372) temperature = EvaluateWithAnomalyTerm(TypeKForwardPositive , voltage, 10, true);
            if(thermocoupleType == OpenLayers.Base.ThermocoupleType.B)
                if(voltage >= 0 && voltage <= 630) temperature = EvaluateWithAnomalyTerm(TypeBForwardLow , voltage, 7, false);
                else if(voltage >= 630 && voltage <= 1820) temperature = EvaluateWithAnomalyTerm(TypeBForwardHigh , voltage, 9, false);
            if(thermocoupleType == OpenLayers.Base.ThermocoupleType.E)
                if(voltage >= -270 && voltage <= 0) temperature = EvaluateWithAnomalyTerm(TypeEForwardNegative , voltage, 14, false);
                else if(voltage > 0 && voltage <= 1000) temperature = EvaluateWithAnomalyTerm(TypeEForwardPositive , voltage, 11, false);
            if(thermocoupleType == OpenLayers.Base.ThermocoupleType.N)
                if(voltage >= -270 && voltage <= 0) temperature = EvaluateWithAnomalyTerm(TypeNForwardNegative , voltage, 9, false);
                else if(voltage > 0 && voltage <= 1300) temperature = EvaluateWithAnomalyTerm(TypeNForwardPositive , voltage, 11, false);
            // R and S split at 1064.18 and 1664.5 with the lower piece inclusive, so each boundary
            // value uses the lower table; the whole accepted span is -50 to 1768.1.
            if(thermocoupleType == OpenLayers.Base.ThermocoupleType.R)
                if(voltage >= -50 && voltage <= 1064.18) temperature = EvaluateWithAnomalyTerm(TypeRForwardLow , voltage, 10, false);
                else if(voltage > 1064.18 && voltage <= 1664.5) temperature = EvaluateWithAnomalyTerm(TypeRForwardMid , voltage, 6, false);
                else if(voltage > 1664.5 && voltage <= 1768.1) temperature = EvaluateWithAnomalyTerm(TypeRForwardHigh , voltage, 5, false);
            if(thermocoupleType == OpenLayers.Base.ThermocoupleType.S)
                if(voltage >= -50 && voltage <= 1064.18) temperature = EvaluateWithAnomalyTerm(TypeSForwardLow , voltage, 9, false);
                else if(voltage > 1064.18 && voltage <= 1664.5) temperature = EvaluateWithAnomalyTerm(TypeSForwardMid , voltage, 5, false);
                else if(voltage > 1664.5 && voltage <= 1768.1) temperature = EvaluateWithAnomalyTerm(TypeSForwardHigh , voltage, 5, false);
            if(thermocoupleType == OpenLayers.Base.ThermocoupleType.T)
                if(voltage >= -270 && voltage <= 0) temperature = EvaluateWithAnomalyTerm(TypeTForwardNegative , voltage, 15, false);
                else if(voltage > 0 && voltage <= 400) temperature = EvaluateWithAnomalyTerm(TypeTForwardPositive , voltage, 9, false);
            // The division applies to every branch, including the 0 default, while
            // VoltageToTemperature applies the reverse factor to its input rather than its output.
            return temperature / 1000;
        }
        /// <summary>
        /// Sums coefficients[i] * voltage^i for i from 0 to max - 1, reading only the first max
        /// entries; max above coefficients.Length throws IndexOutOfRangeException, and max 0
        /// returns 0.
        /// </summary>
        internal static double EvaluatePolynomial(double[] coefficients, double voltage, int max) {
            double temperature = 0;
            // Math.Pow(0, 0) is 1, so an argument of 0 returns coefficients[0]; each power is
            // computed afresh by Pow, not carried over from the previous term.
            for(int i = 0; i < max; i++)  temperature += coefficients[i] * System.Math.Pow(voltage,i);
            return temperature;
        }
        /// <summary>
        /// With extraExp false this gives the same sum as EvaluatePolynomial; with it true the same
        /// sum is computed and the exponential bump is added. The two ifs cover both values, so the
        /// final return is reached only on the true path.
        /// </summary>
        internal static double EvaluateWithAnomalyTerm(double[] coefficients, double voltage, int max, bool extraExp) {
            double temperature = 0;
            if(!extraExp) {
                for(int i = 0; i < max; i++)  temperature += coefficients[i] * System.Math.Pow(voltage,i);
                return temperature;
            }
            if(extraExp) {
                for(int i = 0; i < max; i++)  temperature += coefficients[i] * System.Math.Pow(voltage,i);
                // Worked for TypeKForwardPositive at 0: (0 - 126.9686)^2 is about 16121, times
                // -0.0001183432 is about -1.908, exp of that is about 0.1484, times 0.1185976 is
                // about 0.0176, nearly cancelling the first entry of -0.0176004.
                temperature += AnomalyAmplitude * System.Math.Exp(AnomalyExponentScale * System.Math.Pow((voltage - AnomalyCenterTemperature),2));
            }
            return temperature;
        }
        /// <summary>
        /// Scales the argument by 1000, picks an inverse table by type and range, and returns the
        /// polynomial sum unscaled; an unmatched type or an out-of-range argument returns 0.
        /// </summary>
        internal static double VoltageToTemperature(OpenLayers.Base.ThermocoupleType thermocoupleType, double temperature) {
            // The range bounds below are in these scaled units: an argument of 0.01 becomes 10,
            // which for type K falls in [0, 20.644) and selects TypeKInverseLow.
            temperature *= 1000;
            double voltage = 0;
            // Each split uses < on the lower piece and >= on the next, so a split value such as
            // 42.919 goes to the higher table, the opposite of the forward method's rule.
            if(thermocoupleType == OpenLayers.Base.ThermocoupleType.J)
                if(temperature >= -8.095 && temperature < 0) voltage = EvaluatePolynomial(TypeJInverseNegative, temperature, 9);
                else if(temperature >= 0 && temperature < 42.919) voltage = EvaluatePolynomial(TypeJInverseLow, temperature, 9);
                else if(temperature >= 42.919 && temperature <= 69.8) voltage = EvaluatePolynomial(TypeJInverseHigh, temperature, 9);
            if(thermocoupleType == OpenLayers.Base.ThermocoupleType.K)
                if(temperature >= -5.891 && temperature < 0) voltage = EvaluatePolynomial(TypeKInverseNegative, temperature, 10);
                else if(temperature >= 0 && temperature < 20.644) voltage = EvaluatePolynomial(TypeKInverseLow, temperature, 10);
                else if(temperature >= 20.644 && temperature <= 54.886) voltage = EvaluatePolynomial(TypeKInverseHigh, temperature, 10);
            if(thermocoupleType == OpenLayers.Base.ThermocoupleType.B)
                if(temperature >= 0.291 && temperature < 2.431) voltage = EvaluatePolynomial(TypeBInverseLow, temperature, 9);
                else if(temperature >= 2.431 && temperature <= 13.83) voltage = EvaluatePolynomial(TypeBInverseHigh, temperature, 9);
            if(thermocoupleType == OpenLayers.Base.ThermocoupleType.E)
                if(temperature >= -9.84 && temperature < 0) voltage = EvaluatePolynomial(TypeEInverseNegative, temperature, 10);
                else if(temperature >= 0 && temperature <= 76.38) voltage = EvaluatePolynomial(TypeEInversePositive, temperature, 10);
            if(thermocoupleType == OpenLayers.Base.ThermocoupleType.N)
                if(temperature >= -4 && temperature < 0) voltage = EvaluatePolynomial(TypeNInverseNegative, temperature, 10);
                else if(temperature >= 0 && temperature < 20.613) voltage = EvaluatePolynomial(TypeNInverseLow, temperature, 10);
                else if(temperature >= 20.613 && temperature <= 47.55) voltage = EvaluatePolynomial(TypeNInverseHigh, temperature, 10);
            // The Mid and Upper ranges overlap between 11.361 and 13.228; the branches are tested
            // in order, so Mid wins there, and 19.739 goes to Upper because that test comes first
            // and is inclusive.
            if(thermocoupleType == OpenLayers.Base.ThermocoupleType.R)
                if(temperature >= -0.226 && temperature < 1.923) voltage = EvaluatePolynomial(TypeRInverseLow, temperature, 11);
                else if(temperature >= 1.923 && temperature < 13.228) voltage = EvaluatePolynomial(TypeRInverseMid, temperature, 11);
                else if(temperature >= 11.361 && temperature <= 19.739) voltage = EvaluatePolynomial(TypeRInverseUpper, temperature, 11);
                else if(temperature >= 19.739 && temperature <= 21.103) voltage = EvaluatePolynomial(TypeRInverseHigh, temperature, 11);
            // Same ordering rule as R: Mid wins the overlap from 10.332 to 11.95, 17.536 goes to
            // HighA, and HighB is read with max 8 of its 10 entries.
            if(thermocoupleType == OpenLayers.Base.ThermocoupleType.S)
                if(temperature >= -0.235 && temperature < 1.874) voltage = EvaluatePolynomial(TypeSInverseLow, temperature, 10);
                else if(temperature >= 1.874 && temperature < 11.95) voltage = EvaluatePolynomial(TypeSInverseMid, temperature, 10);
                else if(temperature >= 10.332 && temperature <= 17.536) voltage = EvaluatePolynomial(TypeSInverseHighA, temperature, 10);
                else if(temperature >= 17.536 && temperature <= 18.693) voltage = EvaluatePolynomial(TypeSInverseHighB, temperature, 8);
            // T has no piece at or above a scaled 20.872, so such arguments fall through and leave
            // 0.
            if(thermocoupleType == OpenLayers.Base.ThermocoupleType.T)
                if(temperature >= -5.603 && temperature < 0) voltage = EvaluatePolynomial(TypeTInverseNegative, temperature, 8);
                else if(temperature >= 0 && temperature < 20.872) voltage = EvaluatePolynomial(TypeTInversePositive, temperature, 8);
            // Returned without rescaling, since the factor of 1000 was applied only to the input.
            return voltage;
        }
    }
}
