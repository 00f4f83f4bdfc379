// Nour viaggia da Atene a Budapest; Majd è rimasto a casa.
// location: 1 Atene, 2 Belgrado, 3 Budapest (ids di Content/constants/map.json).
VAR location = 1

MUSIC 1
TIME 21:30
Nour = Majd? Ci sei?
Nour = Finalmente sono ad Atene. Il pullman è arrivato un'ora fa.
* [Finalmente!] Finalmente! Com'è andato il viaggio?
    Nour = Lungo. Ma l'autista ha cantato tutto il tempo, era divertente.
* [Sei stanca?] Sarai sfinita, no?
    Nour = Un po'. Ma sono felicissima di essere qui.
- -> athenes_201

== athenes_201 ==
Nour = Fa ancora caldo, anche di notte.
Nour = FAKE 2500
Nour = Bene, vado a dormire. Il treno per Belgrado parte presto.
Majd = Dormi bene! Scrivimi domani.
WAIT 1m AWAY
TIME 08:15
MUSIC EVOLVE
Nour = Buongiorno! Sono sul treno.
Nour = Come va a casa?
* [😊] 😊
* [😂] 😂
* [❤] ❤
- Nour = Mi manchi anche tu.
Nour = Mandami una foto, voglio vedere la tua faccia del mattino!
* [IMAGE salon-majd] IMAGE salon-majd
- Nour = Non sei cambiato, ah ah.
WAIT 30s BUSY
~ location = 2
Nour = Ecco, Belgrado!
Nour = IMAGE riviere
Nour = Il fiume, proprio accanto alla stazione.
* [Resta un po'] Che bello. Resta un giorno in più, goditela!
    -> serbie_087
* [Prosegui] Non perdere tempo, tua zia ti aspetta.
    -> hongrie_103

== serbie_087 ==
Nour = Va bene, vado a fare una passeggiata lungo l'acqua.
WAIT 20s
Nour = Sono tornata. Ho mangiato delle crêpe enormi.
-> hongrie_103

== hongrie_103 ==
MUSIC STOP
TIME 19:40
~ location = 3
Nour = Budapest! Mia zia è venuta a prendermi alla stazione.
Nour = Grazie di esserci stato per tutto il viaggio.
MUSIC 2
Majd = Sempre. Raccontami tutto quando puoi.
WAIT 10s
Nour = VOCAL epilogue
-> END
