// El día de la salida.
Nour = Tengo la mochila lista. ¡Pesa mucho!
Majd = ¿Has cogido el cargador?
Nour = Sí, sí. Y los «pasteles de tu madre» también.
Nour = El autobús sale en diez minutos.
Majd = Buen viaje, Nour.
Nour = ¡Hasta esta noche, desde Atenas!
-> END
