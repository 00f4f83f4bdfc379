// Nour reist von Athen nach Budapest; Majd ist zu Hause geblieben.
// location: 1 Athen, 2 Belgrad, 3 Budapest (ids aus Content/constants/map.json).
VAR location = 1

MUSIC 1
TIME 21:30
Nour = Majd? Bist du da?
Nour = Ich bin endlich in Athen. Der Bus ist vor einer Stunde angekommen.
* [Endlich!] Endlich! Wie war die Fahrt?
    Nour = Lang. Aber der Fahrer hat die ganze Zeit gesungen, das war lustig.
* [Bist du müde?] Du musst völlig erschöpft sein, oder?
    Nour = Ein bisschen. Aber ich bin so froh, hier zu sein.
- -> athenes_201

== athenes_201 ==
Nour = Es ist immer noch warm, sogar nachts.
Nour = FAKE 2500
Nour = So, ich gehe schlafen. Der Zug nach Belgrad fährt früh.
Majd = Schlaf gut! Schreib mir morgen.
WAIT 1m AWAY
TIME 08:15
MUSIC EVOLVE
Nour = Guten Morgen! Ich sitze im Zug.
Nour = Wie geht's zu Hause?
* [😊] 😊
* [😂] 😂
* [❤] ❤
- Nour = Du fehlst mir auch.
Nour = Schick mir ein Foto, ich will dein Morgengesicht sehen!
* [IMAGE salon-majd] IMAGE salon-majd
- Nour = Du hast dich nicht verändert, haha.
WAIT 30s BUSY
~ location = 2
Nour = Geschafft, Belgrad!
Nour = IMAGE riviere
Nour = Der Fluss, gleich neben dem Bahnhof.
* [Bleib noch] Wie schön. Bleib noch einen Tag, genieß es!
    -> serbie_087
* [Weiter] Trödel nicht, deine Tante wartet auf dich.
    -> hongrie_103

== serbie_087 ==
Nour = Na gut, ich gehe am Wasser spazieren.
WAIT 20s
Nour = Ich bin zurück. Ich habe riesige Pfannkuchen gegessen.
-> hongrie_103

== hongrie_103 ==
MUSIC STOP
TIME 19:40
~ location = 3
Nour = Budapest! Meine Tante hat mich am Bahnhof abgeholt.
Nour = Danke, dass du die ganze Reise über da warst.
MUSIC 2
Majd = Immer. Erzähl mir alles, wenn du kannst.
WAIT 10s
Nour = VOCAL epilogue
-> END
