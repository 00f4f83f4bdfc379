// Nour travels from Athens to Budapest; Majd stayed at home.
// location: 1 Athens, 2 Belgrade, 3 Budapest (ids of Content/constants/map.json).
VAR location = 1

MUSIC 1
TIME 21:30
Nour = Majd? Are you there?
Nour = I'm finally in Athens. The bus got in an hour ago.
* [At last!] At last! How was the ride?
    Nour = Long. But the driver sang the whole way, it was funny.
* [Are you tired?] You must be exhausted, right?
    Nour = A bit. But I'm so happy to be here.
- -> athenes_201

== athenes_201 ==
Nour = It's still warm, even at night.
Nour = FAKE 2500
Nour = Right, I'm going to sleep. The train to Belgrade leaves early.
Majd = Sleep well! Write to me tomorrow.
WAIT 1m AWAY
TIME 08:15
MUSIC EVOLVE
Nour = Good morning! I'm on the train.
Nour = How are things at home?
* [😊] 😊
* [😂] 😂
* [❤] ❤
- Nour = I miss you too.
Nour = Send me a picture, I want to see your morning face!
* [IMAGE salon-majd] IMAGE salon-majd
- Nour = You haven't changed, ha ha.
WAIT 30s BUSY
~ location = 2
Nour = That's it, Belgrade!
Nour = IMAGE riviere
Nour = The river, right next to the station.
* [Stay a while] It's lovely. Stay one more day, enjoy it!
    -> serbie_087
* [Keep going] Don't linger, your aunt is waiting for you.
    -> hongrie_103

== serbie_087 ==
Nour = All right, I'll go for a walk by the water.
WAIT 20s
Nour = I'm back. I ate huge pancakes.
-> hongrie_103

== hongrie_103 ==
MUSIC STOP
TIME 19:40
~ location = 3
Nour = Budapest! My aunt came to pick me up at the station.
Nour = Thank you for being there the whole trip.
MUSIC 2
Majd = Always. Tell me everything when you can.
WAIT 10s
Nour = VOCAL epilogue
-> END
