// Nour voyage d'Athènes à Budapest ; Majd est resté à la maison.
// location : 1 Athènes, 2 Belgrade, 3 Budapest (ids de Content/constants/map.json).
VAR location = 1

MUSIQUE 1
TIME 21:30
Nour = Majd ? Tu es là ?
Nour = Je suis enfin à Athènes. Le bus est arrivé il y a une heure.
* [Enfin !] Enfin ! Comment s'est passé le trajet ?
    Nour = Long. Mais le chauffeur chantait tout le temps, c'était drôle.
* [Tu es fatiguée ?] Tu dois être épuisée, non ?
    Nour = Un peu. Mais je suis trop contente d'être ici.
- -> athenes_201

== athenes_201 ==
Nour = Il fait encore chaud, même la nuit.
Nour = FAUX 2500
Nour = Bon, je vais dormir. Le train pour Belgrade part tôt.
Majd = Dors bien ! Écris-moi demain.
ATTENDRE 1m ABSENTE
TIME 08:15
MUSIQUE EVOLVE
Nour = Bonjour ! Je suis dans le train.
Nour = Ça va, à la maison ?
* [😊] 😊
* [😂] 😂
* [❤] ❤
- Nour = Toi aussi tu me manques.
Nour = Envoie-moi une photo, que je voie ta tête du matin !
* [IMAGE salon-majd] IMAGE salon-majd
- Nour = Tu n'as pas changé, ha ha.
ATTENDRE 30s OCCUPEE
~ location = 2
Nour = Ça y est, Belgrade !
Nour = IMAGE riviere
Nour = Le fleuve, juste à côté de la gare.
* [Reste un peu] C'est beau. Reste un jour de plus, profite !
    -> serbie_087
* [Continue] Ne traîne pas, ta tante t'attend.
    -> hongrie_103

== serbie_087 ==
Nour = D'accord, je vais me promener au bord de l'eau.
ATTENDRE 20s
Nour = Je suis revenue. J'ai mangé des crêpes énormes.
-> hongrie_103

== hongrie_103 ==
MUSIQUE STOP
TIME 19:40
~ location = 3
Nour = Budapest ! Ma tante est venue me chercher à la gare.
Nour = Merci d'avoir été là pendant tout le voyage.
MUSIQUE 2
Majd = Toujours. Raconte-moi tout quand tu peux.
ATTENDRE 10s
Nour = VOCAL epilogue
-> END
