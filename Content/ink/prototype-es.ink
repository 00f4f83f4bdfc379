// Nour viaja de Atenas a Budapest; Majd se ha quedado en casa.
// location: 1 Atenas, 2 Belgrado, 3 Budapest (ids de Content/constants/map.json).
VAR location = 1

MUSIC 1
TIME 21:30
Nour = ¿Majd? ¿Estás ahí?
Nour = Por fin estoy en Atenas. El autobús llegó hace una hora.
* [¡Por fin!] ¡Por fin! ¿Qué tal el viaje?
    Nour = Largo. Pero el conductor cantó todo el rato, fue divertido.
* [¿Estás cansada?] Debes de estar agotada, ¿no?
    Nour = Un poco. Pero estoy muy contenta de estar aquí.
- -> athenes_201

== athenes_201 ==
Nour = Todavía hace calor, incluso de noche.
Nour = FAKE 2500
Nour = Bueno, me voy a dormir. El tren a Belgrado sale temprano.
Majd = ¡Que duermas bien! Escríbeme mañana.
WAIT 1m AWAY
TIME 08:15
MUSIC EVOLVE
Nour = ¡Buenos días! Estoy en el tren.
Nour = ¿Qué tal todo en casa?
* [😊] 😊
* [😂] 😂
* [❤] ❤
- Nour = Yo también te echo de menos.
Nour = ¡Mándame una foto, quiero ver tu cara de recién levantado!
* [IMAGE salon-majd] IMAGE salon-majd
- Nour = No has cambiado nada, ja, ja.
WAIT 30s BUSY
~ location = 2
Nour = ¡Ya está, Belgrado!
Nour = IMAGE riviere
Nour = El río, justo al lado de la estación.
* [Quédate un poco] Qué bonito. ¡Quédate un día más y disfruta!
    -> serbie_087
* [Sigue] No te entretengas, tu tía te espera.
    -> hongrie_103

== serbie_087 ==
Nour = Vale, voy a pasear junto al agua.
WAIT 20s
Nour = Ya he vuelto. He comido unos crepes enormes.
-> hongrie_103

== hongrie_103 ==
MUSIC STOP
TIME 19:40
~ location = 3
Nour = ¡Budapest! Mi tía vino a buscarme a la estación.
Nour = Gracias por estar ahí durante todo el viaje.
MUSIC 2
Majd = Siempre. Cuéntamelo todo cuando puedas.
WAIT 10s
Nour = VOCAL epilogue
-> END
