/*
 * Maps a country or territory name, spelled exactly as in the keys, to a pair of its English name
 * and a lowercase code. The pairs sit in one static dictionary that is built once and then only
 * read by the shown code. A lookup such as Lista["Brasil"] yields ("Brazil", "br"), and
 * Lista["Escócia"].IsoCode yields "gb-sct". Several codes are shared by more than one name, so the
 * table is meant to be read from name to pair and not the other way round. There are no methods:
 * callers index the field or call TryGetValue on it directly.
 */
using System.Collections.Generic;

namespace DorbeNo.Services
{
    /// <summary>
    /// The static field initializer runs once, no later than the first access to Lista, so every
    /// caller gets the same dictionary instance for the life of the app domain. Because that
    /// instance is shared, a change made through it by one caller is seen by all others. The shown
    /// class never changes the contents after building them. Dictionary allows concurrent reads,
    /// but writes mixed with reads from other threads are not supported.
    /// </summary>
    public static class PaisesData
    {
        /// <summary>
        /// readonly only stops the field from being reassigned; the dictionary it points to still
        /// accepts Add, Remove and indexer writes. Keys use the default ordinal, case-sensitive
        /// string comparison, so a lookup must match accents, case and punctuation exactly: "Perú"
        /// finds Peru but "Peru" does not, and "E.U.A." needs its dots. The indexer throws
        /// KeyNotFoundException for a missing name, so TryGetValue is the way to probe names that
        /// come from outside. The names NomeIngles and IsoCode come from the field's declared type,
        /// which the initializer's unnamed tuples convert to by identity.
        /// </summary>
        public static readonly Dictionary<string, (string NomeIngles, string IsoCode)> Lista =
            new Dictionary<string, (string, string)>
            {
                // These are index initializers, which call the indexer setter rather than Add, so
                // a repeated key would quietly replace the earlier pair instead of throwing during
                // type initialization. Codes repeat across keys: "Crimeia" and "Ucrânia" both give
                // "ua", and "Zanzibar" and "Tanzânia" both give "tz", so building a code-to-name
                // map with Add would fail on the duplicates. The "gb-" codes for England,
                // Scotland, Wales and Northern Ireland follow the lowercase ISO 3166-2 subdivision
                // form, unlike the two-letter codes. Enumerating the dictionary is not guaranteed
                // to follow this listing order.
                ["Afeganistão"] = ("Afghanistan", "af"), ["Albânia"] = ("Albania", "al"), ["Alemanha"] = ("Germany", "de"),
                ["Andorra"] = ("Andorra", "ad"), ["Angola"] = ("Angola", "ao"), ["Anguilha"] = ("Anguilla", "ai"),
                ["Antígua e Barbuda"] = ("Antigua and Barbuda", "ag"), ["Argentina"] = ("Argentina", "ar"), ["Argélia"] = ("Algeria", "dz"),
                ["Arménia"] = ("Armenia", "am"), ["Aruba"] = ("Aruba", "aw"), ["Arábia Saudita"] = ("Saudi Arabia", "sa"),
                ["Austrália"] = ("Australia", "au"), ["Azerbaijão"] = ("Azerbaijan", "az"), ["Bahamas"] = ("Bahamas", "bs"),
                ["Bangladexe"] = ("Bangladesh", "bd"), ["Barbados"] = ("Barbados", "bb"), ["Barém"] = ("Bahrain", "bh"),
                ["Belize"] = ("Belize", "bz"), ["Benim"] = ("Benin", "bj"), ["Bermudas"] = ("Bermuda", "bm"), ["Bielorrússia"] = ("Belarus", "by"),
                ["Bolívia"] = ("Bolivia", "bo"), ["Bonaire"] = ("Bonaire", "bq"), ["Botsuana"] = ("Botswana", "bw"), ["Brasil"] = ("Brazil", "br"),
                ["Brunei"] = ("Brunei", "bn"), ["Bulgária"] = ("Bulgaria", "bg"), ["Burkina Fasso"] = ("Burkina Faso", "bf"),
                ["Burundi"] = ("Burundi", "bi"), ["Butão"] = ("Bhutan", "bt"), ["Bélgica"] = ("Belgium", "be"), ["Bósnia"] = ("Bosnia and Herzegovina", "ba"),
                ["Cabo Verde"] = ("Cape Verde", "cv"), ["Camarões"] = ("Cameroon", "cm"), ["Camboja"] = ("Cambodia", "kh"), ["Canadá"] = ("Canada", "ca"),
                ["Cazaquistão"] = ("Kazakhstan", "kz"), ["Chade"] = ("Chad", "td"), ["Chile"] = ("Chile", "cl"), ["China"] = ("China", "cn"),
                ["Chipre"] = ("Cyprus", "cy"), ["Chéquia"] = ("Czechia", "cz"), ["Colômbia"] = ("Colombia", "co"), ["Comores"] = ("Comoros", "km"),
                ["Congo"] = ("DR Congo", "cd"), ["Coreia do Norte"] = ("North Korea", "kp"), ["Coreia do Sul"] = ("South Korea", "kr"),
                ["Costa Rica"] = ("Costa Rica", "cr"), ["Costa do Marfim"] = ("Ivory Coast", "ci"), ["Crimeia"] = ("Crimea", "ua"),
                ["Croácia"] = ("Croatia", "hr"), ["Cuba"] = ("Cuba", "cu"), ["Curaçau"] = ("Curaçao", "cw"), ["Dinamarca"] = ("Denmark", "dk"),
                ["Djibuti"] = ("Djibouti", "dj"), ["Dominica"] = ("Dominica", "dm"), ["E.U.A."] = ("United States", "us"), ["Egito"] = ("Egypt", "eg"),
                ["Emirados Árabes"] = ("United Arab Emirates", "ae"), ["Equador"] = ("Ecuador", "ec"), ["Eritreia"] = ("Eritrea", "er"),
                ["Escócia"] = ("Scotland", "gb-sct"), ["Eslováquia"] = ("Slovakia", "sk"), ["Eslovénia"] = ("Slovenia", "si"), ["Espanha"] = ("Spain", "es"),
                ["Essuatíni"] = ("Eswatini", "sz"), ["Estónia"] = ("Estonia", "ee"), ["Etiópia"] = ("Ethiopia", "et"), ["Filipinas"] = ("Philippines", "ph"),
                ["Finlândia"] = ("Finland", "fi"), ["França"] = ("France", "fr"), ["Gabão"] = ("Gabon", "ga"), ["Gana"] = ("Ghana", "gh"),
                ["Geórgia"] = ("Georgia", "ge"), ["Gibraltar"] = ("Gibraltar", "gi"), ["Granada"] = ("Grenada", "gd"), ["Groenlandia"] = ("Greenland", "gl"),
                ["Grécia"] = ("Greece", "gr"), ["Guadalupe"] = ("Guadeloupe", "gp"), ["Guam"] = ("Guam", "gu"), ["Guatemala"] = ("Guatemala", "gt"),
                ["Guiana"] = ("Guyana", "gy"), ["Guiana Francesa"] = ("French Guiana", "gf"), ["Guiné"] = ("Guinea", "gn"), ["Guiné Equatorial"] = ("Equatorial Guinea", "gq"),
                ["Guiné-Bissau"] = ("Guinea-Bissau", "gw"), ["Gâmbia"] = ("Gambia", "gm"), ["Haiti"] = ("Haiti", "ht"), ["Honduras"] = ("Honduras", "hn"),
                ["Hong Kong (RP China)"] = ("Hong Kong", "hk"), ["Hungria"] = ("Hungary", "hu"), ["Ilhas Caimão"] = ("Cayman Islands", "ky"),
                ["Ilhas Cook"] = ("Cook Islands", "ck"), ["Ilhas Faroé"] = ("Faroe Islands", "fo"), ["Ilhas Fiji"] = ("Fiji", "fj"),
                ["Ilhas Martinica"] = ("Martinique", "mq"), ["Ilhas Reunião"] = ("Réunion", "re"), ["Ilhas Salomão"] = ("Solomon Islands", "sb"),
                ["Ilhas T & C"] = ("Turks and Caicos Islands", "tc"), ["Ilhas Virgens (EUA)"] = ("US Virgin Islands", "vi"), ["Ilhas Virgens (RU)"] = ("British Virgin Islands", "vg"),
                ["Ilhas Wallis e Futuna"] = ("Wallis and Futuna", "wf"), ["Indonésia"] = ("Indonesia", "id"), ["Inglaterra"] = ("England", "gb-eng"),
                ["Iraque"] = ("Iraq", "iq"), ["Irlanda"] = ("Republic of Ireland", "ie"), ["Irlanda do Norte"] = ("Northern Ireland", "gb-nir"),
                ["Irão"] = ("Iran", "ir"), ["Islândia"] = ("Iceland", "is"), ["Israel"] = ("Israel", "il"), ["Itália"] = ("Italy", "it"),
                ["Iémen"] = ("Yemen", "ye"), ["Jamaica"] = ("Jamaica", "jm"), ["Japão"] = ("Japan", "jp"), ["Jordânia"] = ("Jordan", "jo"),
                ["Kosovo"] = ("Kosovo", "xk"), ["Koweit"] = ("Kuwait", "kw"), ["Laos"] = ("Laos", "la"), ["Lesoto"] = ("Lesotho", "ls"),
                ["Letónia"] = ("Latvia", "lv"), ["Libéria"] = ("Liberia", "lr"), ["Liechtenstein"] = ("Liechtenstein", "li"), ["Lituânia"] = ("Lithuania", "lt"),
                ["Luxemburgo"] = ("Luxembourg", "lu"), ["Líbano"] = ("Lebanon", "lb"), ["Líbia"] = ("Libya", "ly"), ["Macau (RP China)"] = ("Macau", "mo"),
                ["Macedónia do Norte"] = ("North Macedonia", "mk"), ["Madagáscar"] = ("Madagascar", "mg"), ["Maiote"] = ("Mayotte", "yt"),
                ["Maldivas"] = ("Maldives", "mv"), ["Mali"] = ("Mali", "ml"), ["Malta"] = ("Malta", "mt"), ["Malásia"] = ("Malaysia", "my"),
                ["Maláui"] = ("Malawi", "mw"), ["Marianas do Norte"] = ("Northern Mariana Islands", "mp"), ["Marrocos"] = ("Morocco", "ma"),
                ["Mauritânia"] = ("Mauritania", "mr"), ["Maurícia"] = ("Mauritius", "mu"), ["Mianmar"] = ("Myanmar", "mm"), ["Micronésia"] = ("Micronesia", "fm"),
                ["Moldávia"] = ("Moldova", "md"), ["Mongólia"] = ("Mongolia", "mn"), ["Monserrate"] = ("Montserrat", "ms"), ["Montenegro"] = ("Montenegro", "me"),
                ["Moçambique"] = ("Mozambique", "mz"), ["México"] = ("Mexico", "mx"), ["Namíbia"] = ("Namibia", "na"), ["Nepal"] = ("Nepal", "np"),
                ["Nicarágua"] = ("Nicaragua", "ni"), ["Nigéria"] = ("Nigeria", "ng"), ["Noruega"] = ("Norway", "no"), ["Nova Caledónia"] = ("New Caledonia", "nc"),
                ["Nova Zelândia"] = ("New Zealand", "nz"), ["Níger"] = ("Niger", "ne"), ["Omã"] = ("Oman", "om"), ["Palestina"] = ("Palestine", "ps"),
                ["Panamá"] = ("Panama", "pa"), ["Papua-Nova Guiné"] = ("Papua New Guinea", "pg"), ["Paquistão"] = ("Pakistan", "pk"), ["Paraguai"] = ("Paraguay", "py"),
                ["País de Gales"] = ("Wales", "gb-wls"), ["Países Baixos"] = ("Netherlands", "nl"), ["Perú"] = ("Peru", "pe"), ["Polónia"] = ("Poland", "pl"),
                ["Porto Rico"] = ("Puerto Rico", "pr"), ["Portugal"] = ("Portugal", "pt"), ["Qatar"] = ("Qatar", "qa"), ["Quirguistão"] = ("Kyrgyzstan", "kg"),
                ["Quiribáti"] = ("Kiribati", "ki"), ["Quénia"] = ("Kenya", "ke"), ["Rep. Centro-Africana"] = ("Central African Republic", "cf"),
                ["Rep. do Congo"] = ("Republic of the Congo", "cg"), ["República Dominicana"] = ("Dominican Republic", "do"), ["Roménia"] = ("Romania", "ro"),
                ["Ruanda"] = ("Rwanda", "rw"), ["Rússia"] = ("Russia", "ru"), ["S. Tomé e Príncipe"] = ("São Tomé and Príncipe", "st"),
                ["S. Vincente"] = ("Saint Vincent and the Grenadines", "vc"), ["Salvador"] = ("El Salvador", "sv"), ["Samoa Americana"] = ("American Samoa", "as"),
                ["Samoa Ocidental"] = ("Samoa", "ws"), ["Seicheles"] = ("Seychelles", "sc"), ["Senegal"] = ("Senegal", "sn"), ["Seri Lanca"] = ("Sri Lanka", "lk"),
                ["Serra Leoa"] = ("Sierra Leone", "sl"), ["Singapura"] = ("Singapore", "sg"), ["Somália"] = ("Somalia", "so"), ["St Lucia"] = ("Saint Lucia", "lc"),
                ["Sudão"] = ("Sudan", "sd"), ["Sudão do Sul"] = ("South Sudan", "ss"), ["Suriname"] = ("Suriname", "sr"), ["Suécia"] = ("Sweden", "se"),
                ["Suíça"] = ("Switzerland", "ch"), ["São Bartolomeu"] = ("Saint Barthélemy", "bl"), ["São Cristóvão e Neves"] = ("Saint Kitts and Nevis", "kn"),
                ["São Marino"] = ("San Marino", "sm"), ["São Martinho"] = ("Saint Martin", "mf"), ["São Pedro e Miquelão"] = ("Saint Pierre and Miquelon", "pm"),
                ["Sérvia"] = ("Serbia", "rs"), ["Síria"] = ("Syria", "sy"), ["Tailândia"] = ("Thailand", "th"), ["Taipé (RP China)"] = ("Chinese Taipei", "tw"),
                ["Taiti"] = ("Tahiti", "pf"), ["Tajiquistão"] = ("Tajikistan", "tj"), ["Tanzânia"] = ("Tanzania", "tz"), ["Timor-Leste"] = ("Timor-Leste", "tl"),
                ["Togo"] = ("Togo", "tg"), ["Tonga"] = ("Tonga", "to"), ["Trindade e Tobago"] = ("Trinidad and Tobago", "tt"), ["Tunísia"] = ("Tunisia", "tn"),
                ["Turcomenistão"] = ("Turkmenistan", "tm"), ["Turquia"] = ("Turkey", "tr"), ["Tuvalu"] = ("Tuvalu", "tv"), ["Ucrânia"] = ("Ukraine", "ua"),
                ["Uganda"] = ("Uganda", "ug"), ["Uruguai"] = ("Uruguay", "uy"), ["Uzbequistão"] = ("Uzbekistan", "uz"), ["Vanuatu"] = ("Vanuatu", "vu"),
                ["Venezuela"] = ("Venezuela", "ve"), ["Vietname"] = ("Vietnam", "vn"), ["Zanzibar"] = ("Zanzibar", "tz"), ["Zimbabué"] = ("Zimbabwe", "zw"),
                ["Zâmbia"] = ("Zambia", "zm"), ["África do Sul"] = ("South Africa", "za"), ["Áustria"] = ("Austria", "at"), ["Índia"] = ("India", "in"),
                ["Grã-Bretanha"] = ("Great Britain", "gb"), ["U.R.S.S."] = ("Soviet Union", ""), ["Islas Marshall"] = ("Marshall Islands", "mh"), ["Nauru"] = ("Nauru", "nr"),
                ["Palaos"] = ("Palau", "pw"), ["Rapa Nui"] = ("Easter Island", ""), ["Santa Helena, Ascension y Tristán de Cunha"] = ("Saint Helena, Ascension and Tristan da Cunha", "sh"),
                ["Somalilandia"] = ("Somaliland", "")
            };
    }
}
