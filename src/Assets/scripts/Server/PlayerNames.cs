/*
 * Hands out display names from a fixed built-in list, cycling through it in order and wrapping at
 * the end. Some calls return an empty string instead. Shuffle can reorder the list between calls;
 * its position counter is static and shared by every caller.
 */
using Common;
using UnityEngine;

namespace Server
{
    public static class PlayerNames
    {
        /// <summary>
        /// Position of the next name to hand out. It wraps to 0 once it passes the last entry and
        /// isn't reset by Shuffle.
        /// </summary>
        private static int _nextIdx = 0;

        /// <summary>
        /// Returned exactly as written, including non-Latin scripts, symbols, near-identical
        /// spellings and one entry with a trailing space.
        /// </summary>
        private static readonly string[] _names = new string[] {
            "a", "b", "c", "a1", "b2", "c3",
            "Tomas Vell", "I Am ADMIM", "Ronald0o", "CR7 IS GOD",
            "Trumpomania", "Brannon Trump", "( ͡° ͜ʖ ͡°)", "Lee Chueng", "LORD Bendtner",
            "Homer Gimspson", "Your mom", "Fuk u",
            "I eat you bith", "Hola Senorita", "Pope Franck", "Cola Dola",
            "[45] Drunk", "[[][][][]][", "DROP TABLE;", "HAX0R", "Aykhan", "Ant man",
            "A4N", "Draxxlor", "Heyheyheyhey", "Donald Trump", "Obama", "Barrack Obama",
            "President Erect", "Penislord", "I am home(o)", "Messiiii", "Klopp", "Jürgen",
            "Kill me if you can", "Kill me", "Summit1g", "Angela Merkel", "Le Penn",
            "Bradolf Pitler", "Science biaaaatch", "Pro Gamer Gurl",
            "twitch.com/watchmydik", "JR", "Unknown", "RAB", "Lewandowski",
            "Fappy", "No chin", "Fappy bird", "Doge", "Dogeeeh", "doggie", "Dog", "catt",
            "Godmode", "God", "i am god", "god", "420 blaze it", "420",
            "blaze it", "360 no scope", "president", "weedboy", "snoop dog",
            "[WeeD] Friendly", "[Friendly] I lied", "[Who] hey", "[T4M] R4TA",
            "[TSM] Reginald", "League of Pregnat", "[45M] SaltyX",
            "Dragonborn", "[WEQ] Micro", "Meow", "u a wizard", "Murica first",
            "Wall Specalist", "Build dat wall", "Mexicano", "YNWA4EVER", "Quark",
            "Danish Standard", "Swedish Balls", "RIP SWEDEN", "where my flag", "hamster",
            "hungry", "Samsung", "no china", "DOTA > LOL", "Team with me",
            "Illegal alien", "Exter97", "Goodbye10000", "Hola",
            "Chameleon Boy", "Daniel Rand", "Danielle Moonstar", "Dark Angel", "Dark Beast",
            "Dark Devil", "Tzin Tzin", "Harry 420", "Dr Doom", "Breadmaker", "Buckie",
            "Kitchen bith", "xxx", "Sexy u knw", "Beggar", "bayushi_slick", "Bazoookajoe786",
            "Bballa4EvA23", "II Fight II", "Bean", "vree", "belt", "belt500", "bennard",
            "bgribin", "SpeedyBG", "Big Daddy", "LamePoochini", "BiggerBoat", "bighoppa",
            "Hoppa", "BigKid 1carus", "BigKid66", "Billy", "New York", "bizkit72",
            "BluesJamMan", "booty", "bootyliscious", "bossprym", "gredee", "Bowlringer",
            "puzzydestroyer", "Hillary Clinton", "Clinton", "Crucket Hilbilly", "cry me a river",
            "[TWERK]", "Kim K.", "You suck", "Kuglestøderen", "hepcat1", "SRV BX1", "Lol okay",
            "Squad4", "I aint", "idontcare", "Suck it", "porn is nice", "Faplord25", "King1997",
            "thebest1998", "zero kid", "Holy sh!t", "#!&", "Drop dead", "perpetual irish", "jatsu",
            "Jayhawker", "JimmDogg92", "Jones3d", "GameRush01", "kbxlsfwx", "ketkitten", "Copenhaek",
            "Khoram", "Karina", "Killtrash", "koshnika", "Kurrelgyre", "LockNLoad1", "LOOPY84", "luda",
            "MagnusinDallas", "ThickestBug", "sadkiller78", "moose o death", "heath54", "iNei", "Nosferatu",
            "NOVOCAIN1217", "olivia869", "reDDragon", "pandion124", "player66", "playersixtysix", "666",
            "TrumpDumb", "LordTrump", "Spinachburger", "Pussylover", "Kittycat", "CrankyBaby", "Pyroman[F5]",
            "Best Gamer", "Better than u", "Hai", "Walter", "Find Waldo", "Trump is dead", "FU Trump",
            "Thunder3", "Sandwich Z", "maria", "henrik", "blyat", "l", "hoi", "cyka", "Dragonhunter",
            "United States", "rabbit", "Reckless", "Firebase", "SerialKillah", "cow123", "qwerty", "12345",
            "no name", "nameless", "draq king", "[rOk] Kaiz", "Slowman", "Fat", "kfim", "fdoka", "45kk45", "KAMST",
            "MIA", "Svenska", "RED DEVILS", "Trashkiller", "U are bad", "Fuuuuuu42", "%%%%", "xXx Dragon xXx", "ZzzzzZZzz",
            "Cloud 9", "Faker", "Kathrina", "Joey", "Doctor Who", "Hue van je", "Viva12", "Nils Karv", "Jakob", "fgg", "lkko", "ke2",
            "KETO", "Pizza hunter", "Super Mario bra", "Princess", "weed", "Alexander Mayor", "Putin", "Put!n", "369 no nukes", "mmusallamat jayida",
            "Thanks Brobama", "Telo1000", "striker5430", "Christopher", "Colin19", "Connor", "Dan", "David", "Dominic1998", "Dylan95", "Edward", "Eric2",
            "Evan", "Frankie", "Ahmed", "Abdullah", "Saddam", "Muggabe", "AMERICA FIRST", "Android", "Apple6", "Kim Dim", "Kim Jong Un", "ZZ><ZZ", "Smiley49",
            "Ratman", "Cattie", "Great again", "BRASIL", "OXO", "try me scrub :)", "ggggggg", "PRO", "Internet Explorer", "Big Tasty", "Emin3m", "I am legendary",
            "saert", "ilooki", "####", "enfoire", "jumbo", "RUSSIAN AGGRESSIVE", "669 young rocky", "just eat me", "türkiye", "dotio", "[MG] Arav", "[GG] smartle", "just semen",
            "islam", "ONLINE", "sir", "screw russia", "RUSSIA FIRST", "chosen one", "hamster lord", "Socialist", "bad banana", "gaptiell", "ye beni", "kedi kral", "Merhaba", "ışık hızı",
            "lichtsnelheid", "geile jongen", "vrezen", "best skin eu", "eleccions ara", "olen paras", "zdravstvuyte", "rossiya pervaya", "hulk", "kinky kiki", "freedom", "trevoga", "rdeči",
            "sladko", "zdravo", "sali min ajly", "jsem nadržená", "ragveida", "ātrums", "sebesség", "pulsuz", "gratuit", "la vitesse", "meilleur joueur", "je suis dieu", "trop vite", "slishkom bystro",
            "Neverovatno", "juokingas", "aš esu geras", "tak dobre", "Bill O'Reiley", "HIGH ON WHAT", ".ioioio", "KINGKONG", "123456 ", "lol", "estoy colocado", "beber agua", "sono qui", "Ragazzo", "La La Land", "the winner is",
            "Ladyboy", "handsome", "earthling", "Tadek", "teammates", "pikka", "<3", "diehard", "ALB", "DZ", "gree", "Ivanka", "plastic", "Wooden PC", "no thanks", "hej ven", "nope", "+", "futurama", "FISHERMAN", "Path", "...",
            "Reo", "Link", ":)", "west", "kgok", "Tyylk", "immigrant", "not good", "a bit much", "Deli yurek", "TR", "Troya", "Pumba", "Hakuna matata", "thai food", "Bayern", "pewdiepie", "That guy", "Netkiller", "police",
            "REVOLUTION", "djalë", "Kolibri", "Adi monster", "Kebab", "MUSLIM", "NineTY", "<-->", "Big boy", "SEX", "PieceOfCake", "HPV Vaccine", "Super", "Z1", "q", "AZERI", "Game Over", "Vasa", "LY69", "End",
            "wasd", "sad", "Pacman", "Retardo", "Forehead", "Ezreal", "DOTA", "Diablo", "o m g", "chicken salad", "khorne", "Пакман", "Лучший", "Соси его", "Кофе", "Козырь", "Блядь", "Я съем тебя", "cyka blyat!!",
            "work it", "ไม่ได้", "стоп", "ben bestxxxz", "€£$", "-.-", "(.)(.)", "⨂_⨂", "fjella", "ben bestyy", "troll", "kidd", "asdggv", "asdf", "kvmm",
            "kawaii", "2017", "global", "веселая", "@_@", "Скорость", "rýchly", "apturēt", "jūs ten", "žalias", "μπλε", "Πιάσε με", "λάγνος", "RHIAN", "well", "yes man", "thaiboy", "LEPSA", "ok then", "barça",
            "dumbo", "fuck all", "F5 = music", "PORTO", "banshee", "scary", "Грязный", "весело", "Папа", "Россия первая", "canlı türki", "selam", "yalancı", "utanmaz", "kirli", "sikmek", "başkan", "Президент", "2020", "baffi",
            "a scopare", "piaci", "Mangiami", "yemək", "pis oğlan", "yəhudilər", "bokzz", "sik sevgi", "syö munaa", "vittu venäjä", "Ylpeys", "z ljubeznijo", "mich auf", "großer", "ndaluar atë", "Mirë", "jadikovanje", "123abc",
            "snijeg", "България", "alliberar-nos", "leap", "Quanto", "hiniggiz", "KFC", "slutty bra", "alba?", "die", "hey2002", "yumi", "oxcar", "Zeemo", "Hisham", "Team?", "google", "PACMAN?", "web", "firefox", "no del tot",
            "kingster", "aga", "twitch", "bro!", ":D", "HHAHA", "Gelere?", "dr jake", "analel", "Toshi", "oscar", "Heinz", "manson", "arsenal", "cactus", "finish him", "Extreme", "Pope Poop", "Hail", "MSN", "clooney", "Queen",
            "Liberal", "oh no", "Grozi", "adcv", "hfds", "rtry", "vcvt21", "free algeria", "tl;dr", "say what", "that's hot", "jesus christ", "makumu", "fat girl", "please",
            "/best player\\", "\\\\\\", "$", "o_o", "[x]", "alfa", "tjing", "fine", "nemi", "kst", "el boss", "new world", "Piekel", "atakas", "damia", "serg", "ufo", "!!", "horse", "NTM", "Mzwinkler",
            "goatface", "gaga", "mommy", "BISEXUAL", "mama", "cuka", "Derp", "not okay", "that guy", "lirik", "serious", "@@@@", "___", "kacy", "pits", "ţâţe", "draKului", "oshar", "baby", "tagata", "dracului", "pese", "tausia moni",
            "Baise toi", "faire équipe?", "Le Pen", "même temps", "la musique", "bébé", "attrapez", "décapant", "nei", "snelheid", "prędkość", "Pieprzyć cię", "polska pierwsza", "drużyna", "sh!t", "pijany", "F U C K", "/\\/\\", "<====?",
            "E A T", "[REKT] Nebzie", "Zou", "amazing", "Quag", "!FC!", "denda", "ginger", "MGMT", "LSD", "TGIF", "LSP", "MDM", "MDMA", "THC", "ROFLCPTR", "TZN", "TNZ", "ZDF", "ZKF", "ZAL",
            "WHO", "WHA", "HIW", "AIDS", "pachu", "yannka", "Light94", "wexr", "Nikipol", "fikinas", "Laak", "Sky", "z3", "Bouncha", "Tradu", "dahrak", "fish", "swatt", "snatat",
            "Shimmrad", "exist", "voodoojin", "mechdaf", "eloox", "jakt", "Oioi", "simonfola", "BZ", "dingis", "Buttio", "yaw", "nqux", "regret", "ninavola", "Cecel", "Adrienger",
            "silent", "ochimochio", "nimini", "misha", "cat11", "skowa", "Jonta", "Bobx", "atte", "Ante", "keil", "tazoq", "guadinda", "Whackow88", "mainly", "wromwrom", "anderson",
            "FOXNEWS", "Arucana", "Salq", "mrcpratt", "Merialth", "cptnchronic", "pajoc", "jursaluk", "breezy", "fresh", "killer", "000", "123", "name", "qwe", "pen!s",
            "Schlomo", "And", "RagTi", "Flames", "Ay", "ok", "Kartturi", "gas", "cabbage", "trump", "yomi", "Ely belly", "Perk", "skin", "Zeal", "Twift", "travimus", "Rfon",
            "Inercro", "hexy", "c r a p", "p e n i s", "Cep", "Shirma", "Bigger", "naked", "oldman", "Timo", "dydo", "Pantson", "freak", "phem", "phil", "ui", "0901", "hjj",
            "x-x-x", "bokman", "fake", "sure thing", "seqtion", "rival", "muntzo", "Temp", "Burny", "green", "not me", "Team me", "Merica", "Narnia", "Vague", "bunch",
            "snaxxor", "scrublord", "reed", "utto", "rain", "spidi", "lucas", "snaijder", "fox", "ms", "naf", "stanis", "kjarb", "fris", "olof", "drow", "jew", "TACO",
            "mexican", "zeradon", "oh fk", "qust", "shut", "shortyy", "bitman", "Erdo", "martijn", "fr0", "teammate", "coww", "noobtard", "lord", "Texaz", "herder", "BR",
            "Microsoft", "Franco", "Tomx", "xzxzx", "¤_¤", "###", "drink", "drunk", "rus", "chico", "soy mejor", "Sucio", "Bonita", "córneo", "retarded", "Que", "Shoxli",
            "Tez", "Xtraz", "Help", "F E K Z", "Nee", "(o)_(o)", "Dongers", "Macho", "+ +", "feels bad", "best country", "shit happens", "007", ",.,", "kkkkkkkkk", "Estra",
            "cool", "Texmex", "Buritoman", "sips", "KSE", "Ketzo", "mate?", "haha", "bam", "panda", "Walky", "nice", "unknown", "die tard", "you suck", "retardo",
            "asdfghjk", "zxcvbn", "09876", "!", "==", "[]", "¤%", "#", "ko", "Teemo", "Shroomy", "Ally", "STOP", "Masturbating", "black", "Wolf", "Chaox", "navi",
            "Narco", "slim", "Smurfing", "Jesus Christ", "snake", "Hairy", "balls", "Buddy", "Fil Bad", "'~'", "Report", "Rapart", "Rampart", "Racksack", "Packlag", "Laggy",
            "U mad bro", "Catch me if you can", "Uncatchable", "Immortal", "Batman", "Superman", "Iron Fist", "Spiderman", "Iron Man", "Wonder Woman", "Cyborg", "Aquaman",
            "Flash", "Hulk", "Captain America", "Black Widow", "Hawkeye", "Dr Strange", "Warmachine", "Iron Patriot", "Rescue", "Falcon", "Winter Soldier",
            "Darkseid", "Thanos", "Star Lord", "Thor", "Black Panther", "Luke Cage", "Jessica Jones", "Daredevil", "Nuke", "Black Cat",
            "Catwoman", "Kingpin", "Punisher", "Arrow", "Green Arrow", "Firestorm", "Atom", "White Canary", "Black Canary", "Reverse Flash", "Zoom", "Hunter Zolomon", "Venom", "Carnage",
            "Mysterio", "Dr Octopus", "Sandman", "HideOnKush", "Bilbo Swaggins", "HanSoloQ", "Dryus", "Wizikx", "azxd", "Comic Sans", "swagger", "rvng", "EAT",
            "Asian", "Pitt", "Baywatch", "show me tits", "Stan Gee", "Ritada", "ruski", "cyka blyat", "EPIC ME", "Sry not sorry", "Pussi", "Big dick bill", "Best Paceman", "Cockio", "Ceaz",
            "Maika", "Jerky", "jansa", "Too much", "uham", "dadada", "x0x0x", "4321", "yyy", "cxcv", "qdsa", "ahafae", "adf4gh", "vcvbh1", "cadva", "alalalala", "messiah", "youtube", "tyler",
            "get big bro", "murican", "fapping", "8471s", "zzxc1", "vsfvn", "75u43", "dfff1e2", "vwbwrh22", "xdcxzc1", "763vxza2", "+0ovv", "90000",
            "Bulldog", "Scout", "Sona", "south", "surrna", "[o]_[o]", "(]--[)", "trans", "nay to the gay", "personal space", "agn0", "babyboy", "erection", "sexxx", "Eram", "Hou", "wat?",
            "Do u even lift", "Zizara", "Realx", "TheberClaps", "LivedMan", "DeadMan", "NoMan", "FarblerWiggle", "MoosedBoop", "Alkaxierz", "Develana", "Exilez", "SteelMan", "Skeet", "Womp wompy",
            "Zatraman", "Moyomoto", "Diviniria", "Dispersion", "arbsml", "Tony", "Tiger", "giraf", "giraffe", "rhino", "pango", "pingu", "birdy", "Hafsa", "Hefsa", "Hef", "Hil", "hum", "hm",
            "got", "Chine", "cringe", "soda", "pop", "Unleash", "Ram", "Sad", "Sam", "Max", "hail", "Hydra", "hooman", "doggz", "lil dogy", "dø", "då", "dæ", "déz", "dèx", "about me",
            "crazii", "grav", "Gravity", "gravity", "hold on", "draggin'", "heav", "heavy", "hea", "[mex]", "[arg]", "[fr]", "{de}", "(dk)", "(swe)", "8nor8",
            "|", "~", "'", "\"", "\\", "-", ".", ",", ";", ":", "k", "kk", "kkk", "barr",
            "Tonald Drump", "nuh", "hassan", "hussein", "mahmoud", "mohamed", "mahamed", "ibrahim", "abhram", "shola", "shelom", "xhi", "zhi", "chi", "ki", "li", "lee", "lii", "lim", "harley", "quin",
            "quinn", "queenx", "cardi", "undrstnd", "UnDrStNd", "-le¨sd2.x-saxl2", "sadjoj3215ø", "øææ.x.p", "adsfef", "xxc.-z.pe", "peastplæl", "øæxcplawc", "21359kasx",
            "3152395", "238325", "9951", "006", "012512", "64mcxv", "89436xc", "41205i32156", "maxcm8", "1079p", "719i", "32", "42", "x42xxx", "pushn", "comptnin", "pandz", "osm2346",
            "sawg", "swag", "watch", "wtch", "cosmzo", "cozmo", "KozmoZ", "ZkasADWkoAWD", "ADkoasdm\"kasdmo", "AIKdm","I AzM BOT", "I AMz AI", "I, AIx", "I, Robot", "Robot, I",
            "Bot, I am?", "DeBock", "De-Bock", "anthonach", "Anothny", "ñiño", "lix", "zoneb", "bonez", "zenob", "bolle", "boll", "ball", "ballx", "ballz", "rolfz",
            "rollxx", "Salah", "salah", "mo salah", "Mohamed Salah", "Salah, M", "Salah 11", "11 Salah", "mosalah", "masalah", "SALAH", "SaLaH", "Firfir", "mané", "dijk",
            "djik", "right", "wrong", "half", "quart", "engineer", "engine", "existenz", "exzzz", "cufus", "hero", "schlinger", "kazod", "amaze", "4m4z3", "idex", "ideax",
            "Deadpøl", "deadpæl", "dreadpool", "MCSTF", "mdj", "pok", "reptile", "arachnid", "Arachno", "Trachno", "Ravioli", "lasagn", "intelbox", "stepu", "stepy", "danimarci",
            "archer","arch", "Alien", "ampexo", "alez", "almight", "Alnight", "BetaTao", "Angryman", "Manangry", "Manthing", "thing of man", "jugg", "juggy", "bplay", "cplay", "dplay", "eplay", "xplay",
            "zplay", "wplay", "yelow", "bloxmast", "blib", "blakfur", "bubli", "usyb", "ysub", "zsub", "seop", "saop", "zhoo", "lwoo", "mawd", "mawh", "Chron", "Chrono", "chrzo", "chr0", "chr1", "tyl1",
            "dank", "piz", "piez", "Pliz", "Pylon", "craft", "mraft", "kmbas", "wadok", "WadokXD", "XAmoASDo", "A325mX", "DEVIL", "LIVED", "Bat", "the Bat", "guydude",
            "winez", "schoot", "itazi", "123em",  "09x,as8", "flattr", "grim2342", "gtg", "ynah", "hyena", "rotman", "roman", "Himm", "Jin", "Xin", "kin", "Jokerz!", "heyde", "kok",
            "cok", "koc", "bok", "Kobox", "Kloboz", "legati", "megati", "segati", "ScoreboardIt", "Shade", "Zhader", "Xhader", "Xafok", "Killjoy", "Grimjo",
            "Meim", "AWmdaoK", "Klawoskxm", "AWDmiWA", "AD25mi235lk", "Ælpxoik", "| asodko |", "{ xmomrg }", "( dfgælxcv ))", "))))..", ". . .", "layoon", "lahjma",
            "micro", "Micro", "Microdust"
        };

        public static void Shuffle()
        {
            // The field is readonly, but that only fixes which array is used. The reordering goes
            // through the Shuffle extension on the array, and the cycle then continues from the
            // current _nextIdx.
            _names.Shuffle();
        }

        public static string GetRandomName()
        {
            // Random.value lies in 0..1 inclusive, so about 40% of calls return an empty name.
            // Those calls don't move the index.
            if (Random.value <= 0.4f)
                return string.Empty;

            // Checked before reading, so the cycle restarts at the first entry and names repeat in
            // the same order until the next Shuffle.
            if (_nextIdx >= _names.Length)
                _nextIdx = 0;

            return _names[_nextIdx++];
        }
    }
}
